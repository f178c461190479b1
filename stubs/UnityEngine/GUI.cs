// Stand-in of the Unity engine (immediate-mode GUI): nothing is drawn. Controls get rects from a
// simple flow layout and each repaint pass is recorded as text (GUIRecord) for the host; clicks and
// typed text come from the host by caption.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum EventType {
		keyDown = 4,
		repaint = 7,
	}

	/// <summary>The event of the current OnGUI pass. mousePosition is in GUI coordinates (y down).</summary>
	public class Event {
		public static Event current { get; internal set; } = new Event();

		public EventType type { get; internal set; } = EventType.repaint;
		public KeyCode keyCode { get; internal set; }
		public Vector2 mousePosition { get; internal set; }
	}

	/// <summary>The scripts only name a style ("Button"); nothing is drawn, so it changes nothing.</summary>
	public class GUIStyle {
		public static implicit operator GUIStyle(string name) { return new GUIStyle(); }
	}

	public class GUILayoutOption {
		internal string Kind;
		internal float Value;
	}

	/// <summary>One recorded control. Rect is in GUI coordinates (pixels, y down from the screen top).</summary>
	public class GUIControl {
		public string Kind;     // "Button", "Toggle", "TextField", "Label", "Box"
		public string Caption;  // text, texture name, or a text field's value
		public bool Enabled;
		public Rect Rect;
		public bool On;         // toggles: the state drawn
		public string Text;     // text fields: the value drawn
	}

	/// <summary>The stand-in's own record of the GUI, and the host's way to click and type.</summary>
	public static class GUIRecord {
		/// <summary>The controls of the last repaint pass, in drawing order.</summary>
		public static IReadOnlyList<GUIControl> LastPass { get { return _lastPass; } }

		/// <summary>
		/// On the next frame's first OnGUI pass, the first enabled Button or Toggle with this caption
		/// returns true (a toggle its flipped value).
		/// </summary>
		public static void QueueClick(string caption) { _click = caption; }

		/// <summary>The next frame's first enabled TextField returns this.</summary>
		public static void QueueText(string text) { _text = text; }

		/// <summary>
		/// Called once per frame by Engine.Frame: a keyDown pass for each key that went down this
		/// frame, then the repaint pass, which is recorded.
		/// </summary>
		internal static void RunOnGUI() {
			foreach (KeyCode key in Input.keys.down.ToArray())
				Pass(EventType.keyDown, key);
			_lastPass = Pass(EventType.repaint, default(KeyCode));
		}

		internal static void ResetState() {
			_lastPass = new List<GUIControl>();
			_click = _text = null;
			Event.current = new Event();
		}

		/// <summary>Records a control; true if it takes the queued click.</summary>
		internal static bool Add(string kind, string caption, Rect rect, bool on = false, string text = null) {
			_pass.Add(new GUIControl { Kind = kind, Caption = caption ?? "", Enabled = GUI.enabled, Rect = rect, On = on, Text = text });
			if (_click == null || _click != caption || !GUI.enabled || (kind != "Button" && kind != "Toggle"))
				return false;
			_click = null;
			return true;
		}

		/// <summary>The queued text for an enabled text field, or null.</summary>
		internal static string TakeText() {
			string text = GUI.enabled ? _text : null;
			if (text != null)
				_text = null;
			return text;
		}

		private static List<GUIControl> Pass(EventType type, KeyCode key) {
			Vector3 mouse = Input.mousePosition;
			Event.current = new Event { type = type, keyCode = key, mousePosition = new Vector2(mouse.x, Screen.height - mouse.y) };
			GUI.enabled = true;
			GUI.color = Color.white;
			GUILayoutUtility.BeginPass();
			List<GUIControl> pass = _pass = new List<GUIControl>();
			Engine.Broadcast("OnGUI");
			_pass = null;
			// A queued click or text applies to the first pass only.
			_click = _text = null;
			return pass;
		}

		private static List<GUIControl> _lastPass = new List<GUIControl>();
		private static List<GUIControl> _pass;
		private static string _click, _text;
	}

	public static class GUI {
		/// <summary>Controls drawn while false are recorded as disabled and never take a click.</summary>
		public static bool enabled { get; set; } = true;
		public static Color color { get; set; } = Color.white;

		public static void Box(Rect position, string text) { GUIRecord.Add("Box", text, position); }
	}

	public static class GUILayout {
		public static void Label(string text) {
			GUIRecord.Add("Label", text, GUILayoutUtility.Next(GUILayoutUtility.TextSize(text)));
		}

		public static bool Button(string text, params GUILayoutOption[] options) {
			return GUIRecord.Add("Button", text, GUILayoutUtility.Next(GUILayoutUtility.TextSize(text), options));
		}

		public static string TextField(string text) {
			text = GUIRecord.TakeText() ?? text ?? "";
			Vector2 size = GUILayoutUtility.TextSize(text);
			size.x = Mathf.Max(size.x, GUILayoutUtility.MinFieldWidth);
			GUIRecord.Add("TextField", text, GUILayoutUtility.Next(size), false, text);
			return text;
		}

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) {
			return Toggle(value, text, GUILayoutUtility.TextSize(text), options);
		}

		public static bool Toggle(bool value, Texture image, GUIStyle style, params GUILayoutOption[] options) {
			return Toggle(value, image != null ? image.name : "", GUILayoutUtility.ImageSize, options);
		}

		public static void BeginArea(Rect screenRect) { GUILayoutUtility.BeginArea(screenRect); }
		public static void EndArea() { GUILayoutUtility.EndArea(); }
		public static void BeginHorizontal() { GUILayoutUtility.BeginGroup(true, 0); }
		public static void EndHorizontal() { GUILayoutUtility.EndGroup(); }

		/// <summary>Nothing scrolls by itself: the position comes back as given and offsets the content.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition) { return BeginScrollView(scrollPosition, false, false); }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical) {
			GUILayoutUtility.BeginGroup(false, alwaysShowVertical ? GUILayoutUtility.ScrollbarWidth : 0, scrollPosition);
			return scrollPosition;
		}

		public static void EndScrollView() { GUILayoutUtility.EndGroup(); }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption { Kind = "Width", Value = width }; }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption { Kind = "MaxWidth", Value = maxWidth }; }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption { Kind = "MaxHeight", Value = maxHeight }; }

		private static bool Toggle(bool value, string caption, Vector2 size, GUILayoutOption[] options) {
			bool clicked = GUIRecord.Add("Toggle", caption, GUILayoutUtility.Next(size, options), value);
			return clicked ? !value : value;
		}
	}

	/// <summary>
	/// The flow layout. Each pass starts with a vertical group over the whole screen. In a vertical
	/// group controls stack downwards and take the group's width; in a horizontal group they go left
	/// to right at their natural width (text length * 8 + 16). Options override and clamp sizes.
	/// All rects are in screen GUI coordinates, so they compare directly with Event.mousePosition.
	/// </summary>
	public static class GUILayoutUtility {
		internal const float Spacing = 4, LineHeight = 16, RowHeight = 22, MinFieldWidth = 96, ScrollbarWidth = 16;
		internal static readonly Vector2 ImageSize = new Vector2(48, 48);

		/// <summary>The rect of the last control or group laid out.</summary>
		public static Rect GetLastRect() { return _lastRect; }

		internal static Vector2 TextSize(string text) {
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Math.Max(longest, line.Length);
			return new Vector2(longest * 8 + 16, RowHeight + (lines.Length - 1) * LineHeight);
		}

		internal static void BeginPass() {
			_groups.Clear();
			_groups.Push(new Group { X = 0, Y = 0, Width = Screen.width, IsArea = true });
			_lastRect = new Rect(0, 0, 0, 0);
		}

		/// <summary>The rect for the next control of natural size <paramref name="size"/>.</summary>
		internal static Rect Next(Vector2 size, params GUILayoutOption[] options) {
			Group g = Top;
			float width = g.Horizontal ? size.x : g.Width, height = size.y;
			foreach (GUILayoutOption o in options) {
				if (o.Kind == "Width") width = o.Value;
			}
			foreach (GUILayoutOption o in options) {
				if (o.Kind == "MaxWidth") width = Mathf.Min(width, o.Value);
				if (o.Kind == "MaxHeight") height = Mathf.Min(height, o.Value);
			}
			Rect rect = g.Horizontal ? new Rect(g.X + g.Used, g.Y, width, height) : new Rect(g.X, g.Y + g.Used, width, height);
			Advance(g, width, height);
			_lastRect = rect;
			return rect;
		}

		internal static void BeginArea(Rect rect) {
			_groups.Push(new Group { X = rect.x, Y = rect.y, Width = rect.width, IsArea = true });
		}

		internal static void EndArea() {
			while (_groups.Count > 1 && !_groups.Pop().IsArea) { }
		}

		/// <summary>A group starts where the parent's next control would; a scroll offset shifts its content.</summary>
		internal static void BeginGroup(bool horizontal, float reserve, Vector2 scroll = default(Vector2)) {
			Group p = Top;
			float width = p.Horizontal ? p.Width - p.Used : p.Width;
			float x = p.Horizontal ? p.X + p.Used : p.X, y = p.Horizontal ? p.Y : p.Y + p.Used;
			_groups.Push(new Group { Horizontal = horizontal, X = x - scroll.x, Y = y - scroll.y, StartX = x, StartY = y, Width = width - reserve });
		}

		internal static void EndGroup() {
			if (_groups.Count < 2 || Top.IsArea)
				return;
			Group g = _groups.Pop();
			float used = Mathf.Max(0, g.Used - Spacing);
			float width = g.Horizontal ? used : g.Cross, height = g.Horizontal ? g.Cross : used;
			Advance(Top, width, height);
			_lastRect = new Rect(g.StartX, g.StartY, width, height);
		}

		private static void Advance(Group g, float width, float height) {
			g.Used += (g.Horizontal ? width : height) + Spacing;
			g.Cross = Mathf.Max(g.Cross, g.Horizontal ? height : width);
		}

		private static Group Top { get { return _groups.Peek(); } }

		private class Group {
			public bool Horizontal, IsArea;
			public float X, Y, StartX, StartY, Width;
			public float Used;   // along the group's direction, including a trailing spacing
			public float Cross;  // the largest size across it
		}

		private static readonly Stack<Group> _groups = new Stack<Group>();
		private static Rect _lastRect;
	}
}
