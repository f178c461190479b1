using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Marks the cockpit. While its part is on a ship, PartManager makes it that ship's Bridge.
	/// </summary>
	[AddComponentMenu("Ship/Parts/Bridge")]
	public class Bridge : ShipPartComponent {
	}
}
