using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Where a screen's tooltip goes: below the topbar or right of the sidebar.
	/// </summary>
	public enum TooltipPosition {
		Topbar,
		Sidebar
	}

	/// <summary>
	/// Base of the screens with a topbar and a sidebar. Subclasses call Tooltip after each control
	/// and base.OnGUI last, which draws the tooltip of the control under the mouse over the panels.
	/// </summary>
	public abstract class UIBase : OrderedBehavior {
		private const float TooltipWidth = 250;

		private string _tooltip;
		private TooltipPosition _tooltipPosition;
		private float _sidebarWidth, _topbarHeight;

		public virtual void Update0() {
		}

		public virtual void OnGUI() {
			// The tooltip is found and drawn in the same repaint pass, then forgotten.
			if (_tooltip == null || Event.current.type != EventType.repaint)
				return;

			int lines = 0;
			foreach (string line in _tooltip.Split('\n'))
				lines += 1 + line.Length / 30;
			float height = 8 + 16 * lines;
			Vector2 mouse = Event.current.mousePosition;
			Rect rect;
			if (_tooltipPosition == TooltipPosition.Topbar)
				rect = new Rect(Mathf.Max(0, Mathf.Min(mouse.x, Screen.width - TooltipWidth)), _topbarHeight, TooltipWidth, height);
			else
				rect = new Rect(_sidebarWidth, Mathf.Max(_topbarHeight, Mathf.Min(mouse.y, Screen.height - height)), TooltipWidth, height);
			GUI.Box(rect, _tooltip);
			_tooltip = null;
		}

		/// <summary>
		/// Remembers the text when the mouse is over the control laid out just before. Mouse-over
		/// is only checked on repaint, when layout rects are final.
		/// </summary>
		protected void Tooltip(string text, TooltipPosition position, float sidebarWidth, float topbarHeight) {
			if (Event.current.type != EventType.repaint || !GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
				return;
			_tooltip = text;
			_tooltipPosition = position;
			_sidebarWidth = sidebarWidth;
			_topbarHeight = topbarHeight;
		}
	}
}
