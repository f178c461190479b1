using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// A bullet from a BulletTurret. It flies straight at a constant speed and spin until it has
	/// travelled Range or hit something.
	/// </summary>
	[AddComponentMenu("Weapons/Bullet")]
	public class Bullet : MonoBehaviour {
		public float Range = 20;
		public int OperationalDamage = 10;
		public int StructuralDamage = 10;

		[System.NonSerialized]
		public ShipManager SourceShip;
		[System.NonSerialized]
		public Vector3 ConstantVelocity;
		[System.NonSerialized]
		public float ConstantSpin;

		private float _travelled;

		/// <summary>
		/// The step ahead is raycast before the physics step moves the bullet, so a fast bullet
		/// cannot pass through a part between two steps.
		/// </summary>
		public void FixedUpdate() {
			rigidbody.velocity = ConstantVelocity;
			rigidbody.angularVelocity = new Vector3(0, 0, ConstantSpin);

			float step = Mathf.Min(ConstantVelocity.magnitude * Time.deltaTime, Range - _travelled);
			Vector3 dir = ConstantVelocity.normalized;
			Vector3 from = transform.position;
			float left = step;
			RaycastHit hit;
			while (left > 0 && Physics.Raycast(from, dir, out hit, left, Layers.AllAllegiancesMask | Layers.AsteroidsMask)) {
				var cpc = hit.collider.GetComponent<CombinedPartCollider>();
				if (cpc == null || cpc.Ship != SourceShip) {
					OnHit(hit, cpc, dir);
					return;
				}
				// Its own ship's colliders are passed through: the ray goes on from inside.
				float skip = hit.distance + 0.001f;
				from += dir * skip;
				left -= skip;
			}

			_travelled += step;
			if (_travelled >= Range)
				Destroy(gameObject);
		}

		private void OnHit(RaycastHit hit, CombinedPartCollider cpc, Vector3 dir) {
			if (cpc != null) {
				// Only the owner of the ship hit sends the damage, so every peer takes it once. The
				// point is nudged inside so the cell is the one entered.
				if (cpc.Ship != null && cpc.Ship.networkView.isMine) {
					ColRow cr = cpc.GetContactColRow(hit.point + dir * 0.01f);
					cpc.Ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, cr.Column, cr.Row, OperationalDamage, StructuralDamage);
				}
			} else {
				hit.collider.SendMessage("OnDamage", OperationalDamage, SendMessageOptions.DontRequireReceiver);
			}
			Destroy(gameObject);
		}
	}
}
