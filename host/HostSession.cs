/*
 * Drives the game from typed commands, with no window. Start registers the scenes and assets once,
 * resets the engine and loads the main menu. Run splits a command line, turns it into GUI, mouse,
 * key or axis input through Engine and GUIRecord, and then runs frames so the input takes effect.
 * It returns the screen from ScreenText, or a message when the command could not be carried out.
 * Controls are looked up in GUIRecord.LastPass, the controls of the latest OnGUI pass, so a
 * command acts on what the last printed screen showed. An exception in any command becomes a
 * one-line error, and the session goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder.Host {
	/// <summary>
	/// Plays Unity's part: the scenes and assets (see Scenes), the frame loop, and the typed
	/// commands with the screen printed as text. Tests drive it as the program does.
	/// </summary>
	public static class HostSession {
		/// <summary>Frames run after each command, so clicks take effect and the screen shows it.</summary>
		public const int FramesPerCommand = 2;

		/// <summary>The input axes the scripts read (Unity's Input Manager names).</summary>
		public static readonly string[] Axes = { "Horizontal", "Vertical", "Rotate", "Camera Horizontal", "Camera Vertical", "Camera Zoom" };

		/// <summary>
		/// Guards the one-time registration: a second Start resets the engine and reloads the menu,
		/// but reuses the scenes and assets already built.
		/// </summary>
		private static bool _registered;

		/// <summary>Registers the scenes and assets (once), then starts afresh at the main menu.</summary>
		public static void Start() {
			if (!_registered) {
				Scenes.Register();
				Scenes.BuildAssets();
				_registered = true;
			}
			Engine.Reset();
			Application.LoadLevel("MainMenu");
			// One frame runs after loading, so the first screen shows the menu's controls.
			Engine.Frame();
		}

		/// <summary>Runs one command line and returns the screen after it, or what was wrong.</summary>
		public static string Run(string commandLine) {
			string error;
			try {
				error = Execute(commandLine.Trim());
			} catch (Exception e) {
				// The message ends with the first stack-trace line; the null-conditional calls
				// cope with a missing stack trace.
				error = "error: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
			}
			// A null result means success, so the screen is printed. The empty result of quit is
			// returned as it is. Any other message gets a trailing newline so the next output
			// starts on its own line.
			return error == null ? ScreenText() : error.EndsWith("\n") || error == "" ? error : error + "\n";
		}

		private static string Execute(string line) {
			int space = line.IndexOf(' ');
			string cmd = space < 0 ? line : line.Substring(0, space);
			// arg keeps inner spaces so captions and axis names with spaces survive; args splits
			// it into words. For example, "axis Camera Zoom 0.5" gives cmd "axis", arg "Camera
			// Zoom 0.5" and three args.
			string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
			string[] args = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (cmd) {
				case "click": {
					// Only buttons and toggles can be clicked, and a disabled one is refused
					// before the mouse moves.
					GUIControl c = FindControl(arg, k => k.Kind == "Button" || k.Kind == "Toggle");
					if (c == null)
						return "no button '" + arg + "'";
					if (!c.Enabled)
						return "'" + c.Caption + "' is disabled";
					// The mouse is put over the control first, so the queued click lands where the
					// control is drawn.
					MouseOnto(c);
					GUIRecord.QueueClick(c.Caption);
					break;
				}
				case "hover": {
					GUIControl c = FindControl(arg, k => true);
					if (c == null)
						return "no control '" + arg + "'";
					MouseOnto(c);
					break;
				}
				case "type":
					if (!GUIRecord.LastPass.Any(c => c.Kind == "TextField"))
						return "no text field";
					GUIRecord.QueueText(arg);
					break;
				case "mouse": {
					float x, y;
					// Invariant culture makes "1.5" parse the same under any system locale.
					if (args.Length != 2 || !TryFloat(args[0], out x) || !TryFloat(args[1], out y))
						return "usage: mouse X Y";
					Engine.SetMousePosition(new Vector3(x, y, 0));
					break;
				}
				case "cell": {
					int col, row;
					if (args.Length != 2 || !int.TryParse(args[0], out col) || !int.TryParse(args[1], out row))
						return "usage: cell COL ROW";
					ShipManager ship = CurrentShip();
					if (ship == null)
						return "no ship";
					// The cell's screen point comes from the current ship, and its depth is
					// dropped for the mouse.
					Vector3 p = ship.ScreenPointAtColRow(new ColRow(col, row));
					Engine.SetMousePosition(new Vector3(p.x, p.y, 0));
					break;
				}
				case "press":
				case "key":
				case "hold":
				case "release": {
					if (args.Length == 0)
						return "usage: " + cmd + " NAME";
					// key takes only the first word as the name and treats the rest as modifiers;
					// press, hold and release take the whole argument, so multi-word names such as
					// "Follow Mode" work.
					string name = cmd == "key" ? args[0] : arg;
					Action<bool> set = Setter(name);
					if (set == null)
						return "unknown key or button '" + name + "'";
					// hold and release only change the state; the frames run after the switch let
					// the scripts see it.
					if (cmd == "hold" || cmd == "release") {
						set(cmd == "hold");
						break;
					}
					var mods = new List<KeyCode>();
					// Every modifier is checked before anything is pressed, so a bad modifier
					// leaves no key held down.
					foreach (string m in cmd == "key" ? args.Skip(1) : new string[0]) {
						if (m != "ctrl" && m != "shift")
							return "usage: key KEYCODE [ctrl] [shift]";
						mods.Add(m == "ctrl" ? KeyCode.LeftControl : KeyCode.LeftShift);
					}
					// The modifiers go down, the key goes down for a single frame, then both are
					// released, so scripts see one tap with the modifiers held. The usual frames
					// after the command run as well.
					foreach (KeyCode m in mods)
						Engine.SetKey(m, true);
					set(true);
					Engine.Frame();
					set(false);
					foreach (KeyCode m in mods)
						Engine.SetKey(m, false);
					break;
				}
				case "axis": {
					float v;
					// Axis names can contain spaces, so the value is taken after the last space.
					// For example, "Camera Zoom -1" gives the name "Camera Zoom" and the value -1.
					int last = arg.LastIndexOf(' ');
					if (last < 0 || !TryFloat(arg.Substring(last + 1), out v))
						return "usage: axis NAME VALUE";
					string name = arg.Substring(0, last).Trim();
					if (!Axes.Contains(name))
						return "unknown axis '" + name + "'";
					Engine.SetAxis(name, v);
					break;
				}
				case "frames": {
					int n;
					if (args.Length != 1 || !int.TryParse(args[0], out n) || n < 0)
						return "usage: frames N";
					// The loop stops early if the game asks to quit. It returns directly, so the
					// extra command frames are not added; "frames 0" just prints the screen.
					for (int i = 0; i < n && !Engine.QuitRequested; i++)
						Engine.Frame();
					return null;
				}
				case "show":
					// Show's listing is returned in place of the screen and already ends with a
					// newline.
					return Show();
				case "quit":
					return "";
				default:
					return "unknown command '" + cmd + "'";
			}
			for (int i = 0; i < FramesPerCommand && !Engine.QuitRequested; i++)
				Engine.Frame();
			return null;
		}

		/// <summary>The screen: the scene, the last OnGUI pass's controls, and a line per ship.</summary>
		public static string ScreenText() {
			var sb = new StringBuilder();
			// The header line is the loaded scene's name in brackets, with " quit" added once
			// quitting was requested.
			sb.Append("[").Append(Application.loadedLevelName).Append("]").Append(Engine.QuitRequested ? " quit" : "").Append('\n');
			foreach (GUIControl c in GUIRecord.LastPass) {
				// Boxes without a caption carry no text and are left out.
				if (c.Kind == "Box" && string.IsNullOrEmpty(c.Caption))
					continue;
				// A text field shows its typed text, falling back to the caption while the text is
				// null.
				sb.Append("  ").Append(c.Kind).Append(' ').Append(Quote(c.Kind == "TextField" ? c.Text ?? c.Caption : c.Caption));
				if (!c.Enabled)
					sb.Append(" [disabled]");
				if (c.Kind == "Toggle" && c.On)
					sb.Append(" [on]");
				sb.Append('\n');
			}
			// Ships missing a rigidbody or a part, person or job list print zero velocity or zero
			// counts.
			foreach (ShipManager s in ShipManager.AllShips) {
				Rigidbody rb = s.rigidbody;
				sb.Append("  ship ").Append(s.name).Append(" pos ").Append(V(s.transform.position))
					.Append(" vel ").Append(V(rb != null ? rb.velocity : Vector3.zero))
					.Append(" parts ").Append(s.Parts != null ? s.Parts.Count : 0)
					.Append(" people ").Append(s.People != null ? s.People.Count : 0)
					.Append(" jobs ").Append(s.Jobs != null ? s.Jobs.Count : 0).Append('\n');
			}
			return sb.ToString();
		}

		private static string Show() {
			var sb = new StringBuilder();
			var lines = new List<string>();
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
				string path = t.name;
				for (Transform p = t.parent; p != null; p = p.parent)
					path = p.name + "/" + path;
				// GetComponentsInChildren is filtered back to this object's own components,
				// leaving out the Transform every object has.
				var comps = t.gameObject.GetComponentsInChildren<Component>()
					.Where(c => c.gameObject == t.gameObject && !(c is Transform))
					.Select(c => c.GetType().Name);
				lines.Add(path + " " + V(t.position) + " " + string.Join(",", comps));
			}
			// An ordinal sort makes the listing independent of the order in which objects are
			// found.
			lines.Sort(StringComparer.Ordinal);
			foreach (string l in lines)
				sb.Append("  ").Append(l).Append('\n');
			sb.Append("  GL primitives: ").Append(GL.Recorded.Count).Append('\n');
			return sb.ToString();
		}

		private static ShipManager CurrentShip() {
			// In the game scene the selected ship is used; otherwise the builder's ship is used,
			// or none.
			if (GameLogic.Current != null)
				return GameLogic.Current.SelectedShip;
			return BuilderUI.Current != null ? BuilderUI.Current.Ship : null;
		}

		/// <summary>The control with that caption (any case), an enabled one first.</summary>
		private static GUIControl FindControl(string caption, Func<GUIControl, bool> kind) {
			var matches = GUIRecord.LastPass.Where(c => kind(c) && string.Equals(c.Caption, caption, StringComparison.OrdinalIgnoreCase));
			// An exact-case caption wins over a case-insensitive one, then enabled over disabled.
			// For example, "start" finds "Start", and of two "Start" buttons the enabled one.
			return matches.OrderBy(c => c.Caption == caption ? 0 : 1).ThenBy(c => c.Enabled ? 0 : 1).FirstOrDefault();
		}

		private static void MouseOnto(GUIControl c) {
			// GUI rectangles count y down from the top and the mouse counts up from the bottom.
			// With a screen 600 high, a centre at y 100 becomes mouse y 500.
			Engine.SetMousePosition(new Vector3(c.Rect.center.x, Screen.height - c.Rect.center.y, 0));
		}

		/// <summary>Sets a mouse button (left, right, middle), a key (a KeyCode name) or a named input button.</summary>
		private static Action<bool> Setter(string name) {
			// The index is the mouse button number: left 0, right 1, middle 2.
			int button = Array.IndexOf(new[] { "left", "right", "middle" }, name);
			if (button >= 0)
				return down => Engine.SetMouseButton(button, down);
			KeyCode key;
			// Names are matched ignoring case. The defined-value and leading-digit checks stop
			// numeric strings such as "5", which Enum.TryParse would accept, from being taken as
			// key codes.
			if (Enum.TryParse(name, true, out key) && Enum.IsDefined(typeof(KeyCode), key) && !char.IsDigit(name[0]))
				return down => Engine.SetKey(key, down);
			// "Follow Mode" is the only named input button accepted.
			if (name == "Follow Mode")
				return down => Engine.SetButton(name, down);
			return null;
		}

		private static bool TryFloat(string s, out float v) {
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
		}

		private static string V(Vector3 v) {
			return "(" + F(v.x) + ", " + F(v.y) + ")";
		}

		private static string F(float f) {
			// Adding 0.0 turns a rounded negative zero into plain zero, so "-0" never prints.
			// "0.##" drops trailing zeros: 1.50 prints "1.5" and 3 prints "3".
			return (Math.Round(f, 2) + 0.0).ToString("0.##", CultureInfo.InvariantCulture);
		}

		private static string Quote(string s) {
			// Newlines are escaped so each control stays on one screen line.
			return "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
		}
	}
}
