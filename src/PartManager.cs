using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// The ship's parts and the cells they cover. Adding or removing a part keeps the ship's
	/// colliders, thrusters, bridge, ammo suppliers and the part's jobs in step.
	/// </summary>
	[AddComponentMenu("Ship/Part Manager")]
	public class PartManager : ShipComponent, IEnumerable<ShipPart> {
		private readonly List<ShipPart> _parts = new List<ShipPart>();
		private readonly Dictionary<ColRow, ShipPart> _partMap = new Dictionary<ColRow, ShipPart>();
		private readonly List<Thruster> _thrusters = new List<Thruster>();
		private readonly List<AmmoConsumer> _ammoConsumers = new List<AmmoConsumer>();
		private readonly List<AmmoSupplier> _ammoSuppliers = new List<AmmoSupplier>();

		public int Count {
			get { return _parts.Count; }
		}

		public ReadOnlyCollection<Thruster> AllThrusters {
			get { return _thrusters.AsReadOnly(); }
		}

		/// <summary>
		/// The ship's ammo suppliers that can operate; AmmoConsumer picks the nearest.
		/// </summary>
		public ReadOnlyCollection<AmmoSupplier> AmmoSuppliers {
			get { return _ammoSuppliers.AsReadOnly(); }
		}

		/// <summary>
		/// Registers this component only if the ship has no part manager yet. It is not cleared on
		/// disable: that only happens with the whole ship, and a GUI pass that loads another scene
		/// still reads Ship.Parts afterwards (a destroyed manager reads as null anyway).
		/// </summary>
		public void OnEnable1() {
			if(Ship.Parts == null) Ship.Parts = this;
		}

		/// <summary>
		/// Copies the prefab under this object at the part's cells, turned a quarter turn
		/// counter-clockwise per rotation, wakes it and adds it.
		/// </summary>
		public void InstantiatePart(ShipPart prefab, int column, int row, int rotation) {
			ShipPart part = InstantiateWithoutAwakeEnable(prefab, transform);
			foreach(ShipComponent comp in part.GetComponentsInChildren<ShipComponent>())
				comp.Ship = Ship;
			part.OriginalPrefab = prefab;
			part.Column = column;
			part.Row = row;
			part.Rotation = (rotation % 4 + 4) % 4;
			IntRect rect = part.IntRect;
			part.transform.localPosition = new Vector3(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f, prefab.transform.localPosition.z);
			part.transform.localRotation = Quaternion.AngleAxis(90 * part.Rotation, new Vector3(0, 0, 1));
			AwakeEnableInOrder(part);
			AddPart(part);
		}

		/// <summary>
		/// Also takes over a part moved from another ship (a split): its components' Ship becomes
		/// this ship.
		/// </summary>
		public void AddPart(ShipPart part) {
			if(IndexOf(part) >= 0) return;
			foreach(ShipComponent comp in part.GetComponentsInChildren<ShipComponent>())
				comp.Ship = Ship;
			_parts.Add(part);
			foreach(ColRow cr in part.ColRowGrid()) {
				_partMap[cr] = part;
				Ship.Colliders.AddColRow(cr);
			}
			foreach(ShipPartComponent comp in part.Components) {
				if(comp is Thruster) _thrusters.Add((Thruster)comp);
				if(comp is AmmoConsumer) _ammoConsumers.Add((AmmoConsumer)comp);
				if(comp is Bridge && Ship.Bridge == null) Ship.Bridge = (Bridge)comp;
			}
			part.SetJobsEnabled(true);
			foreach(AmmoConsumer consumer in _ammoConsumers)
				if(consumer.ShipPart == part) consumer.ChooseAmmoSupplier();
			Ship.SignalResetRigidbody();
		}

		/// <summary>
		/// Does nothing for a part that is not here, so a part removed on destruction can be
		/// removed again when Destroy lands.
		/// </summary>
		public void RemovePart(ShipPart part) {
			int index = IndexOf(part);
			if(index < 0) return;
			_parts.RemoveAt(index);
			foreach(ColRow cr in part.ColRowGrid()) {
				ShipPart there;
				if(_partMap.TryGetValue(cr, out there) && ReferenceEquals(there, part)) _partMap.Remove(cr);
				if(Ship.Colliders != null) Ship.Colliders.RemoveColRow(cr);
			}
			// Compared by reference: a destroyed part reads as equal to any other destroyed object.
			_thrusters.RemoveAll(t => ReferenceEquals(t.ShipPart, part));
			foreach(AmmoConsumer consumer in _ammoConsumers.FindAll(c => ReferenceEquals(c.ShipPart, part)))
				consumer.SetAmmoSupplier(null);
			_ammoConsumers.RemoveAll(c => ReferenceEquals(c.ShipPart, part));
			if(!ReferenceEquals(Ship.Bridge, null) && ReferenceEquals(Ship.Bridge.ShipPart, part)) Ship.Bridge = null;
			part.SetJobsEnabled(false);
			Ship.SignalResetRigidbody();
		}

		/// <summary>
		/// Null when no part covers the cell.
		/// </summary>
		public ShipPart GetPartAt(ColRow colRow) {
			ShipPart part;
			return _partMap.TryGetValue(colRow, out part) ? part : null;
		}

		public ShipPart GetPartAt(int column, int row) {
			return GetPartAt(new ColRow(column, row));
		}

		public float GetTotalMass() {
			float mass = 0;
			foreach(ShipPart part in _parts) mass += part.Mass;
			return mass;
		}

		public void GetPartsNotInSet(HashSet<ShipPart> set, List<ShipPart> result) {
			foreach(ShipPart part in _parts)
				if(!set.Contains(part)) result.Add(part);
		}

		/// <summary>
		/// Called by AmmoSupplier while its part can operate; every consumer chooses again.
		/// </summary>
		public void AddPartSupplyingAmmo(AmmoSupplier supplier) {
			if(!_ammoSuppliers.Contains(supplier)) _ammoSuppliers.Add(supplier);
			ChooseAmmoSuppliers();
		}

		public void RemovePartSupplyingAmmo(AmmoSupplier supplier) {
			_ammoSuppliers.RemoveAll(s => ReferenceEquals(s, supplier));
			ChooseAmmoSuppliers();
		}

		public IEnumerator<ShipPart> GetEnumerator() {
			return _parts.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		private void ChooseAmmoSuppliers() {
			foreach(AmmoConsumer consumer in _ammoConsumers) consumer.ChooseAmmoSupplier();
		}

		private int IndexOf(ShipPart part) {
			return _parts.FindIndex(p => ReferenceEquals(p, part));
		}
	}
}
