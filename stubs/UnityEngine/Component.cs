// A plain stand-in of the Unity engine (not the engine itself): Component, Behaviour,
// MonoBehaviour (coroutines, messages), ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;

		/// <summary>Legacy shortcuts: live lookups, null when missing.</summary>
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Camera camera => GetComponent<Camera>();
		public NetworkView networkView => GetComponent<NetworkView>();

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T GetComponentInChildren<T>() { var a = GetComponentsInChildren<T>(); return a.Length > 0 ? a[0] : default(T); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			go.SendMessage(methodName, value, options);
		}

		/// <summary>Called on add, on Instantiate and whenever the active state may have changed.</summary>
		internal virtual void Refresh() { }

		internal override void DestroyNow() {
			if (this is Transform) { Debug.LogError("Can't destroy the Transform component of " + go._name); return; }
			var b = this as Behaviour;
			if (b != null) {
				b.Disable();
				if (b.awoken) Engine.Send(b, "OnDestroy");
			}
			destroyed = true;
			go.comps.Remove(this);
		}
	}

	public class Behaviour : Component {
		internal bool _enabled = true, awoken, live;
		/// <summary>Setting it sends OnEnable/OnDisable when the GameObject is active.</summary>
		public bool enabled { get { return _enabled; } set { _enabled = value; Refresh(); } }

		/// <summary>Awake once the object is first active; OnEnable/OnDisable when enabled-and-active changes.</summary>
		internal override void Refresh() {
			if (destroyed || (object)go == null) return;
			if (!awoken && go.activeInHierarchy) { awoken = true; Engine.Send(this, "Awake"); }
			bool want = _enabled && !destroyed && go.activeInHierarchy;
			if (want == live) return;
			live = want;
			Engine.Send(this, want ? "OnEnable" : "OnDisable");
			var mb = this as MonoBehaviour;
			if (want && mb != null && !mb.started) Engine.pendingStarts.Add(mb);
		}
		internal void Disable() { if (live) { live = false; Engine.Send(this, "OnDisable"); } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		/// <summary>Runs the routine to its first yield now; afterwards one step a frame, after Update.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine { owner = this, routine = routine, frame = Time.frameCount };
			c.Step();
			if (!c.done) Engine.routines.Add(c);
			return c;
		}
	}

	/// <summary>
	/// A running coroutine: each yield waits one frame (the scripts yield only values). Stops when its
	/// behaviour is destroyed or its GameObject inactive.
	/// </summary>
	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal int frame;
		internal bool done;

		internal void Step() {
			if (owner != null && owner.go.activeInHierarchy) {
				try { if (routine.MoveNext()) return; }
				catch (Exception ex) { Debug.LogException(ex); }
			}
			done = true;
		}
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject {
			var o = (T)Activator.CreateInstance(typeof(T), true);
			o._name = "";
			Engine.Send(o, "Awake");
			Engine.Send(o, "OnEnable");
			return o;
		}
	}
}
