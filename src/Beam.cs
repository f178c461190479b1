using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// A BeamTurret's beam along its local +Y. It lasts Lifetime seconds from its last
	/// ReEnergize and meanwhile damages the first enemy part within Range.
	/// </summary>
	[AddComponentMenu("Weapons/Beam")]
	public class Beam : MonoBehaviour {
		public float Range = 10;
		public float Lifetime = 0.5f;
		public int OperationalDamagePerSecond = 30;
		public int StructuralDamagePerSecond = 30;

		[System.NonSerialized]
		public ShipManager SourceShip;

		private float _age;
		// Damage owed but not yet whole, so low rates still add up over frames.
		private float _operationalOwed, _structuralOwed;

		public void ReEnergize() {
			_age = 0;
		}

		public void Update() {
			_age += Time.deltaTime;
			if (_age > Lifetime || SourceShip == null) {
				Destroy(gameObject);
				return;
			}

			float r = (transform.eulerAngles.z + 90) * Mathf.Deg2Rad;
			var dir = new Vector3(Mathf.Cos(r), Mathf.Sin(r));
			RaycastHit hit;
			// Only enemy allegiance layers are searched, so the source ship is never hurt.
			if (!Physics.Raycast(transform.position, dir, out hit, Range, Layers.GetEnemyMask(SourceShip.Allegiance)))
				return;
			var cpc = hit.collider.GetComponent<CombinedPartCollider>();
			if (cpc == null || cpc.Ship == null)
				return;

			_operationalOwed += OperationalDamagePerSecond * Time.deltaTime;
			_structuralOwed += StructuralDamagePerSecond * Time.deltaTime;
			int operational = (int)_operationalOwed, structural = (int)_structuralOwed;
			_operationalOwed -= operational;
			_structuralOwed -= structural;
			// Only the owner of the ship hit sends the damage, so every peer takes it once.
			if ((operational > 0 || structural > 0) && cpc.Ship.networkView.isMine) {
				ColRow cr = cpc.GetContactColRow(hit.point + dir * 0.01f);
				cpc.Ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, cr.Column, cr.Row, operational, structural);
			}
		}
	}
}
