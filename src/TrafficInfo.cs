/*
 * Stores a float amount for each of four directions and reads or writes them by TrafficDirection,
 * throwing for any other value. Helpers add to all four at once, read the amount in the opposite
 * direction, reduce a vector to its dominant axis direction, and tell whether two directions share
 * an axis.
 */
namespace ShipBuilder {
	public class TrafficInfo {
		public float Left { get; set; }
		public float Right { get; set; }
		public float Down { get; set; }
		public float Up { get; set; }
		
		public float this[TrafficDirection dir] {
			get {
				switch ( dir ) {
				case TrafficDirection.Left: return Left;
				case TrafficDirection.Right: return Right;
				case TrafficDirection.Down: return Down;
				case TrafficDirection.Up: return Up;
				default: throw new System.NotSupportedException( dir.ToString() );
				}
			}
			set {
				switch ( dir ) {
				case TrafficDirection.Left: Left = value; break;
				case TrafficDirection.Right: Right = value; break;
				case TrafficDirection.Down: Down = value; break;
				case TrafficDirection.Up: Up = value; break;
				default: throw new System.NotSupportedException( dir.ToString() );
				}
			}
		}

		public void AddToAll( float amount ) {
			Left += amount;
			Right += amount;
			Down += amount;
			Up += amount;
		}
		/// <summary>
		/// Returns the value for the opposite direction, e.g. Left reads Right.
		/// </summary>
		public float GetTrafficAgainst( TrafficDirection dir ) {
			switch ( dir ) {
			case TrafficDirection.Left: return Right;
			case TrafficDirection.Right: return Left;
			case TrafficDirection.Down: return Up;
			case TrafficDirection.Up: return Down;
			default: throw new System.NotSupportedException( dir.ToString() );
			}
		}

		public static TrafficDirection DirectionFromVector( UnityEngine.Vector2 v ) {
			float vx = UnityEngine.Mathf.Abs( v.x );
			float vy = UnityEngine.Mathf.Abs( v.y );
			// Picks the axis with the larger magnitude; equal magnitudes, including the zero
			// vector, give None. E.g. (-3, 1) gives Left, (2, 2) gives None.
			if ( vx > vy ) {
				if ( v.x < 0 ) return TrafficDirection.Left;
				else if ( v.x > 0 ) return TrafficDirection.Right;
				else return TrafficDirection.None;
			}
			else if ( vx < vy ) {
				if ( v.y < 0 ) return TrafficDirection.Down;
				else if ( v.y > 0 ) return TrafficDirection.Up;
				else return TrafficDirection.None;
			}
			else return TrafficDirection.None;
		}
		/// <summary>
		/// Directions congest when they lie on the same axis, including a direction with itself or
		/// its opposite; None or any other value never congests.
		/// </summary>
		public static bool AreDirectionsCongesting( TrafficDirection dir1, TrafficDirection dir2 ) {
			if ( dir1 == TrafficDirection.Left || dir1 == TrafficDirection.Right )
				return dir2 == TrafficDirection.Left || dir2 == TrafficDirection.Right;
			else if ( dir1 == TrafficDirection.Down || dir1 == TrafficDirection.Up )
				return dir2 == TrafficDirection.Down || dir2 == TrafficDirection.Up;
			else
				return false;
		}
	}
}
