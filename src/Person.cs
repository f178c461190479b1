using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// A crewmember. It walks cell by cell to its job's destination, and only while it has a job;
	/// jobs start only in a match, so in the builder nobody walks.
	/// </summary>
	[AddComponentMenu("People/Person")]
	public class Person : ShipComponent {
		/// <summary>
		/// Walking speed in cells per second.
		/// </summary>
		public float Speed = 2;

		public static ReadOnlyCollection<Person> AllPeople { get { return _allPeople.AsReadOnly(); } }
		private static readonly List<Person> _allPeople = new List<Person>();

		/// <summary>
		/// Setting it unassigns the person from the old job and assigns it to the new one.
		/// </summary>
		public Job CurrentJob {
			get { return _currentJob; }
			set {
				if (value == _currentJob)
					return;
				Job old = _currentJob;
				_currentJob = value;
				ResetPath();
				if (old != null)
					old.UnassignPerson(this);
				if (value != null)
					value.AssignPerson(this);
			}
		}

		public bool CarryingAmmo { get; set; }

		/// <summary>
		/// The cell the person stands on, kept in step with the ship's PeopleManager map.
		/// </summary>
		public ColRow CurrentColRow { get; private set; }

		/// <summary>
		/// The direction walked this frame; None when standing.
		/// </summary>
		public TrafficDirection WalkDirection { get; private set; }

		private Job _currentJob;
		private List<ColRow> _path;
		private IntRect _pathDestination;
		private bool _dead;

		public void OnEnable2() {
			if (!_allPeople.Contains(this))
				_allPeople.Add(this);
			if (Ship == null || Ship.People == null)
				return;
			CurrentColRow = Ship.ColRowAtWorldPoint(transform.position);
			if (!Ship.People.Contains(this))
				Ship.People.AddPerson(this);
		}

		public override void OnDisable() {
			base.OnDisable();
			_allPeople.Remove(this);
			CurrentJob = null;
			if (Ship != null && Ship.People != null && Ship.People.Contains(this))
				Ship.People.RemovePerson(this);
		}

		public void UpdatePerson() {
			WalkDirection = TrafficDirection.None;
			// A job that no longer takes this person (its part went to another ship) is dropped.
			if (_currentJob != null && !_currentJob.IsValid(this))
				CurrentJob = null;
			IntRect? destination = _currentJob != null ? _currentJob.GetDestination(this) : null;
			if (destination == null) {
				ResetPath();
				return;
			}
			IntRect dest = destination.Value;
			if (_path != null && !dest.Equals(_pathDestination))
				ResetPath();
			if (_path == null) {
				if (PathManager.IsInside(dest, CurrentColRow)) {
					_currentJob.OnArrived(this);
					return;
				}
				if (!Ship.PathManager.CanSearch)
					return;
				_path = Ship.PathManager.FindPath(CurrentColRow, dest);
				_pathDestination = dest;
				if (_path == null) {
					// Nowhere to go: the job is left to someone who can reach it.
					CurrentJob = null;
					return;
				}
			}
			if (!Ship.PathManager.IsWalkable(_path[0])) {
				ResetPath();
				return;
			}

			// Walk toward the centre of the next cell, in the ship's frame.
			Vector3 local = Ship.transform.InverseTransformPoint(transform.position);
			Vector3 target = Ship.ShipPointAtColRow(_path[0]);
			target.z = local.z;
			Vector3 delta = target - local;
			float step = Speed * Time.deltaTime;
			WalkDirection = TrafficInfo.DirectionFromVector(delta);
			if (delta.magnitude <= step) {
				local = target;
				_path.RemoveAt(0);
			} else {
				local += delta.normalized * step;
			}
			transform.position = Ship.transform.TransformPoint(local);
			if (_path.Count == 0) {
				// The last cell of a path is inside the destination.
				_path = null;
				_currentJob.OnArrived(this);
			}
		}

		/// <summary>
		/// Moves the person's entry in the map when it has stepped onto another cell.
		/// </summary>
		public void LateUpdatePerson() {
			ColRow old = CurrentColRow;
			CurrentColRow = Ship.ColRowAtWorldPoint(transform.position);
			if (CurrentColRow != old)
				Ship.People.UpdatePersonColRow(this, old);
		}

		public void ResetPath() {
			_path = null;
			WalkDirection = TrafficDirection.None;
		}

		public ShipPart GetCurrentPart() {
			return Ship.Parts.GetPartAt(CurrentColRow);
		}

		/// <summary>
		/// Any damage kills: the body stays behind as a DeadPerson, which later damage removes.
		/// </summary>
		public void OnDamage(int damage) {
			if (_dead || damage <= 0)
				return;
			_dead = true;
			gameObject.AddComponent<DeadPerson>();
			Destroy(this);
		}
	}
}
