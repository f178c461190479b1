using System;

namespace ShipBuilder {
	/// <summary>
	/// Base of the scripts that belong to a ship. ShipManager.OnEnable0 sets Ship on every one
	/// below it (its own is itself), so it is there from OnEnable1 on.
	/// </summary>
	public class ShipComponent : OrderedBehavior {
		[NonSerialized] public ShipManager Ship;
	}
}
