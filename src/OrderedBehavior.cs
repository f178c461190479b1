using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Any parameterless void method fits this callback.
	/// </summary>
	public delegate void OrderedEventCall();
}
