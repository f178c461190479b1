/*
 * Moves a flame by Velocity each frame and destroys its game object once Lifetime, counted down by
 * frame time, reaches zero.
 */
namespace ShipBuilder {
	[UnityEngine.AddComponentMenu( "Ship/Flame" )]
	public class Flame : UnityEngine.MonoBehaviour {
		[System.NonSerialized] public UnityEngine.Vector3 Velocity;
		public float Lifetime = 1.0f;
		public float Mass = 0.1f;
		
		public void Update() {
			transform.position += Velocity * UnityEngine.Time.deltaTime;
			Lifetime -= UnityEngine.Time.deltaTime;
			if ( Lifetime <= 0.0f )
				UnityEngine.Object.Destroy( gameObject );
		}
	}
}
