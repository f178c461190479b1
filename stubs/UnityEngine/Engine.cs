// A plain stand-in of the Unity engine (not the engine itself). Engine is its own class, not Unity
// API: the host runs frames, feeds input and registers scenes and assets through it. Also Time,
// Screen, Input, KeyCode, Application, Debug, Profiler, Resources, attributes, SendMessageOptions.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		// Time in ticks of 1/300 s: a frame is 5 ticks (1/60 s), a fixed step 6 (0.02 s).
		internal static int ticks, fixedTicks, frameCount;
		internal static bool inFixed, inFrame;
		static string pendingLevel;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }
		/// <summary>Errors and exceptions logged (also those thrown by messages) since the last Reset.</summary>
		public static int ErrorCount { get; internal set; }

		public static void RegisterScene(string name, Action setup) { scenes[name] = setup; }
		public static void RegisterResource(string name, Object asset) { resources[name] = asset; }

		/// <summary>
		/// A prefab root, outside the scene: it and all under it are never active in hierarchy, get no
		/// messages, survive LoadLevel and Reset. Parent children before adding their components.
		/// </summary>
		public static GameObject NewPrefab(string name) { return new GameObject(name) { asset = true }; }

		/// <summary>
		/// Starts; fixed steps (FixedUpdate, physics); Starts; Update; coroutines; LateUpdate; cameras;
		/// OnGUI; a level load asked for; destruction; input "down" flags clear. Only started
		/// behaviours get the per-frame calls.
		/// </summary>
		public static void Frame() {
			inFrame = true;
			frameCount++;
			ticks += 5;
			RunStarts();
			while (fixedTicks + 6 <= ticks) {
				fixedTicks += 6;
				inFixed = true;
				Broadcast("FixedUpdate");
				Physics.Simulate(0.02f);
				inFixed = false;
			}
			RunStarts();
			Broadcast("Update");
			foreach (var c in routines.ToArray())
				if (!c.done && c.frame != frameCount) c.Step();
			routines.RemoveAll(c => c.done);
			Broadcast("LateUpdate");
			DestroyPending();
			Camera.RenderAll();
			GUIRecord.RunOnGUI();
			if (pendingLevel != null) { var level = pendingLevel; pendingLevel = null; Load(level); }
			DestroyPending();
			Input.EndFrame();
			inFrame = false;
		}

		/// <summary>Destruction waits until after the update loop, before rendering, as in Unity.</summary>
		static void DestroyPending() {
			while (pendingDestroy.Count > 0) {
				var due = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var o in due) if (!o.destroyed) o.DestroyNow();
			}
		}

		static void RunStarts() {
			while (pendingStarts.Count > 0) {
				var list = pendingStarts.ToArray();
				pendingStarts.Clear();
				foreach (var mb in list)
					if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
			}
		}

		/// <summary>Calls the message on every started, enabled MonoBehaviour active in hierarchy.</summary>
		internal static void Broadcast(string message, params object[] args) {
			var live = new List<MonoBehaviour>();
			foreach (var g in objects)
				foreach (var c in g.comps) { var mb = c as MonoBehaviour; if (mb != null && mb.live && mb.started) live.Add(mb); }
			foreach (var mb in live) if (mb.live && !mb.destroyed) Send(mb, message, args);
		}

		/// <summary>Destroys every scene object at once (OnDisable, OnDestroy) and resets time, input, Random.</summary>
		public static void Reset() {
			DestroyRoots(true);
			pendingDestroy.Clear(); pendingStarts.Clear(); routines.Clear();
			ticks = fixedTicks = frameCount = 0;
			inFixed = inFrame = false;
			pendingLevel = null;
			Input.ResetState();
			Random.rng = new System.Random(0);
			QuitRequested = false;
			ErrorCount = 0;
			Application.loadedLevelName = null;
			Network.ResetState();
			GUIRecord.ResetState();
			GL.Clear();
			Physics.ResetState();
		}

		internal static void LoadLevel(string name) {
			if (!scenes.ContainsKey(name)) Debug.LogError("Level '" + name + "' couldn't be loaded");
			else if (inFrame) pendingLevel = name;
			else Load(name);
		}
		static void Load(string name) {
			DestroyRoots(false);
			Application.loadedLevelName = name;
			scenes[name]();
		}
		static void DestroyRoots(bool kept) {
			foreach (var g in objects.ToArray())
				if (!g.destroyed && !g.asset && (kept || !g.keep) && (object)g.transform.parentT == null) g.DestroyNow();
		}

		// ---- input, set by the host ----
		public static void SetAxis(string name, float value) { Input.axes[name] = value; }
		/// <summary>Going down makes GetButtonDown true for the next frame (likewise keys and mouse buttons).</summary>
		public static void SetButton(string name, bool down) { Input.Set(Input.buttons, name, down); }
		public static void SetKey(KeyCode key, bool down) { Input.Set(Input.keys, key, down); }
		public static void SetMouseButton(int button, bool down) { Input.Set(Input.mouse, button, down); }
		/// <summary>Screen pixels, y up.</summary>
		public static void SetMousePosition(Vector3 position) { Input.mousePos = position; }

		// ---- messages ----
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>The most derived method of that name and parameter count, public or not.</summary>
		static MethodInfo Find(Type type, string name, int argc) {
			MethodInfo m;
			if (cache.TryGetValue((type, name, argc), out m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == argc) { m = mi; break; }
			return cache[(type, name, argc)] = m;
		}

		/// <summary>Calls a message (logging exceptions, as Unity); false if there is no such method.</summary>
		internal static bool Send(Object target, string name, params object[] args) {
			if (!(target is MonoBehaviour || target is ScriptableObject)) return false;
			var m = Find(target.GetType(), name, args.Length);
			if (m == null && args.Length == 1) { m = Find(target.GetType(), name, 0); args = new object[0]; }
			if (m == null) return false;
			try { m.Invoke(target, args); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
			catch (ArgumentException ex) { Debug.LogException(ex); }
			return true;
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	/// <summary>AddComponent adds the required component first when it is missing.</summary>
	public sealed class RequireComponent : Attribute {
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	public static class Time {
		/// <summary>Seconds since Reset; inside FixedUpdate the time of that fixed step.</summary>
		public static float time => (Engine.inFixed ? Engine.fixedTicks : Engine.ticks) / 300f;
		/// <summary>1/60 s a frame; 0.02 s inside FixedUpdate.</summary>
		public static float deltaTime => Engine.inFixed ? 0.02f : 1 / 60f;
		public static int frameCount => Engine.frameCount;
	}

	public static class Screen {
		public static int width => 1024;
		public static int height => 768;
	}

	public static class Input {
		internal class State<T> {
			internal readonly HashSet<T> held = new HashSet<T>();
			internal readonly List<T> down = new List<T>();
			internal void Clear() { held.Clear(); down.Clear(); }
		}
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static readonly State<string> buttons = new State<string>();
		internal static readonly State<KeyCode> keys = new State<KeyCode>();
		internal static readonly State<int> mouse = new State<int>();
		internal static Vector3 mousePos;

		internal static void Set<T>(State<T> s, T k, bool isDown) {
			if (!isDown) s.held.Remove(k);
			else if (s.held.Add(k)) s.down.Add(k);
		}
		internal static void EndFrame() { buttons.down.Clear(); keys.down.Clear(); mouse.down.Clear(); }
		internal static void ResetState() { axes.Clear(); buttons.Clear(); keys.Clear(); mouse.Clear(); mousePos = Vector3.zero; }

		public static float GetAxisRaw(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0; }
		public static bool GetButtonDown(string buttonName) => buttons.down.Contains(buttonName);
		public static bool GetKey(KeyCode key) => keys.held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.down.Contains(key);
		public static bool GetMouseButton(int button) => mouse.held.Contains(button);
		public static bool GetMouseButtonDown(int button) => mouse.down.Contains(button);
		/// <summary>Screen pixels, y up.</summary>
		public static Vector3 mousePosition => mousePos;
	}

	public enum KeyCode {
		Comma = 44, Period = 46, C = 99, Y = 121, Z = 122,
		RightShift = 303, LeftShift, RightControl, LeftControl
	}

	public static class Application {
		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static string loadedLevelName { get; internal set; }
		/// <summary>Sets Engine.QuitRequested; the host ends.</summary>
		public static void Quit() { Engine.QuitRequested = true; }
		/// <summary>
		/// Destroys every root not kept by DontDestroyOnLoad (OnDisable, OnDestroy), then runs the
		/// scene's set-up: at once outside Engine.Frame; asked during a frame, at its end (after OnGUI),
		/// as Unity does, so the caller's frame finishes on the old scene.
		/// </summary>
		public static void LoadLevel(string name) { Engine.LoadLevel(name); }
	}

	/// <summary>Prints to standard error.</summary>
	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Engine.ErrorCount++; Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Engine.ErrorCount++; Console.Error.WriteLine("Exception: " + exception); }
	}

	public static class Profiler {
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}

	public static class Resources {
		/// <summary>What the host registered under that name (Engine.RegisterResource), if of that type.</summary>
		public static Object Load(string path, Type systemTypeInstance) {
			Object o;
			return Engine.resources.TryGetValue(path, out o) && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
	}
}
