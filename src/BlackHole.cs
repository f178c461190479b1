using UnityEngine;
using Halfling.Geometry.Dim2;

namespace ShipBuilder {
	/// <summary>
	/// A black hole used in the front end. You don't want any of these in the back end.
	/// </summary>
	[AddComponentMenu("Misc/Black Hole")]
	public class BlackHole : OrderedBehavior {

		public float Range = 100f;
		public float Strength = 1f;
		
		float _sqrDestructionRadius;
		
		public void Awake0() {
			SphereCollider sc = GetComponent<SphereCollider>();
			float radius = transform.lossyScale.x * sc.radius;
			// Kept squared so each cell can be tested with sqrMagnitude and no square root.
			_sqrDestructionRadius = radius * radius;
		}

		public void FixedUpdate2() {
			foreach (Rigidbody r in 
				RigidbodyRef.AllRigidbodies
			) {
				// Subtracting in Vector3 then storing as Vector2 drops z, so the pull stays in the
				// plane and points from the body toward the hole.
				Vector2 delta = transform.position - r.worldCenterOfMass;
				float dist = delta.magnitude;
				if ( dist < Range ) {
					// Pull is strongest at the centre and zero at Range; with Range 100 and dist
					// 25 it scales by 0.75.
					float ratioFromCenter = 1 - dist / Range;
					Vector3 dir3 = delta.normalized;
					r.velocity += dir3 * ratioFromCenter * Strength * 
												Time.deltaTime;
				}
			}
		}

		public void OnTriggerEnter( Collider c ) {
			CombinedPartCollider part = c.GetComponent<CombinedPartCollider>();
			if ( part != null ) {
				// Only the owning machine sends the RPC, so each cell's damage reaches all clients
				// once.
				if ( part.Ship != null && part.Ship.networkView.isMine  ) { // This is on the host!
					foreach ( ColRow colRow in part.ColRowGrid() ) {
						Vector2 gridPos = part.Ship.WorldPointAtColRow( colRow );
						float sqrDist = ( gridPos - (Vector2)transform.position )
																	.sqrMagnitude;
						if ( sqrDist <= _sqrDestructionRadius )
							part.Ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, 
										colRow.Column, colRow.Row, 100000, 100000);
					}
				}
			}
			else {
				// Non-part objects get OnDamage; objects without a handler ignore it.
				c.SendMessage("OnDamage", 100000, SendMessageOptions.DontRequireReceiver);
			}
		}

		public void OnTriggerStay( Collider c ) { // This would definitely cause problems if the host changed to a new computer.
			// Runs every physics step while overlapping, so cells that drift inside later are
			// destroyed too.
			OnTriggerEnter( c );
		}

		public void OnDrawGizmosSelected() {
			Gizmos.DrawWireSphere( transform.position, Range );
		}
	}

}
