using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Contains global constants at runtime.
	/// </summary>
	public class Constants : ScriptableObject {
		/// <summary>
		/// Gets the global constants.
		/// </summary>
		public static Constants Global {
			get {
				if (_global == null) {
					// Loaded lazily on first access and cached; if no Constants asset is found
					// under a Resources folder, this stays null and every access retries the load.
					_global = (Constants)Resources.Load("Constants", typeof(Constants));
				}
				return _global;
			}
		}

		/// <summary>
		/// The prefab to instantiate for new ships.
		/// </summary>
		public ShipManager EmptyShipPrefab;

		/// <summary>
		/// Gets the operational damage due to a collision.
		/// </summary>
		/// <param name="mass1">The mass of the first object.</param>
		/// <param name="mass2">The mass of the second object.</param>
		/// <param name="impactForceSum">The sum of impact forces that led to the collision.</param>
		public int GetCollisionOperationalDamage(float mass1, float mass2, Vector3 impactForceSum) {
			float speed = impactForceSum.magnitude;
			float minMass = Mathf.Min(mass1, mass2);
			// Only the lighter mass counts, so ramming a small object with a huge ship does not
			// scale damage by the huge mass. With exponent 1, mass 2 and impact magnitude 5 give
			// energy 10.
			float incomingEnergy = minMass * Mathf.Pow(speed, CollisionSpeedExponent);
			// The cast truncates toward zero, so small impacts can deal no damage at all; e.g.
			// energy 10 with factor 0.25 gives 2.5, which becomes 2.
			return (int)(incomingEnergy * CollisionOperationalDamageFactor);
		}

		/// <summary>
		/// Gets the structural damage due to a collision.
		/// </summary>
		/// <param name="mass1">The mass of the first object.</param>
		/// <param name="mass2">The mass of the second object.</param>
		/// <param name="impactForceSum">The sum of impact forces that led to the collision.</param>
		public int GetCollisionStructuralDamage(float mass1, float mass2, Vector3 impactForceSum) {
			float speed = impactForceSum.magnitude;
			float minMass = Mathf.Min(mass1, mass2);
			// Same energy formula as the operational damage; only the factor differs, so both
			// kinds of damage scale together with speed.
			float incomingEnergy = minMass * Mathf.Pow(speed, CollisionSpeedExponent);
			return (int)(incomingEnergy * CollisionStructuralDamageFactor);
		}

		/// <summary>
		/// The part database.
		/// </summary>
		public ShipPart[] Parts;

		/// <summary>
		/// The prefab to instantiate for new people.
		/// </summary>
		public Person PersonPrefab;

		/// <summary>
		/// Gets the part limit.
		/// </summary>
		/// <param name="type">The type of part to get the limit of.</param>
		public int GetPartLimit(PartLimitType type) {
			switch (type) {
				case PartLimitType.Bridge:
					return LimitBridges;
				case PartLimitType.Thruster:
					return LimitThrusters;
				default:
					// Any limit type without a case here is treated as a limit of zero.
					return 0;
			}
		}

		/// <summary>
		/// The cost per person consumed.
		/// </summary>
		public int PersonCost = 50;

		/// <summary>
		/// The factor on the size of a collision to convert operational damage.
		/// </summary>
		public float CollisionOperationalDamageFactor = 1;

		/// <summary>
		/// The factor on the size of a collision to convert structural damage.
		/// </summary>
		public float CollisionStructuralDamageFactor = 1;

		/// <summary>
		/// The exponent on collision speed due to inefficiencies.
		/// </summary>
		public float CollisionSpeedExponent = 1;

		/// <summary>
		/// The number of bridges allowed on one ship.
		/// </summary>
		public int LimitBridges = 1;

		/// <summary>
		/// The number of thrusters allowed on one ship.
		/// </summary>
		public int LimitThrusters = 32;

		/// <summary>
		/// The amount of traffic increased per person on a ship.
		/// </summary>
		public float TrafficIncreasePerPerson = 1;

		/// <summary>
		/// The maximum number of connections per server.
		/// </summary>
		public int MaxServerConnections = 3;

		/// <summary>
		/// The port on which to start a server.
		/// </summary>
		public int ServerPort = 10001;

		/// <summary>
		/// The minimum number of view IDs that we will try to allocate at start.
		/// </summary>
		public int MinimumAllocatableViewIDs = 10000;

		/// <summary>
		/// The maximum number of pathfinds to perform each frame.
		/// </summary>
		public int MaxPathfindsPerFrame = 5;

		/// <summary>
		/// The maximum number of distinct allegiances that can exist in the game.
		/// </summary>
		public int MaxAllegiances = 4;

		/// <summary>
		/// The maximum number of ships each player can have.
		/// </summary>
		public int MaxShipsPerPlayer = 4;

		/// <summary>
		/// Cache for Global; it is filled from the asset on first access, not assigned in the
		/// inspector.
		/// </summary>
		private static Constants _global;
	}
}
