using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Mouse buttons and modifier keys. A Click is the button held; a ClickDown is the button
	/// pressed this frame.
	/// </summary>
	public static class Util {
		public static bool LeftClick { get { return Input.GetMouseButton(0); } }
		public static bool RightClick { get { return Input.GetMouseButton(1); } }
		public static bool MiddleClick { get { return Input.GetMouseButton(2); } }

		public static bool LeftClickDown { get { return Input.GetMouseButtonDown(0); } }
		public static bool RightClickDown { get { return Input.GetMouseButtonDown(1); } }

		/// <summary>
		/// Either side's key counts.
		/// </summary>
		public static bool ControlKey {
			get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
		}

		public static bool ShiftKey {
			get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
		}
	}
}
