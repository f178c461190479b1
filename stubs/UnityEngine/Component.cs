// A plain stand-in of the Unity engine (not the engine itself): Component, Behaviour,
// MonoBehaviour (coroutines, messages), ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public string tag { get { return go.tag; } set { go.tag = value; } }

		/// <summary>Legacy shortcuts: live lookups, null when missing.</summary>
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Camera camera => GetComponent<Camera>();
		public NetworkView networkView => GetComponent<NetworkView>();
		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();

		public Component GetComponent(Type type) => go.GetComponent(type);
		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			go.SendMessage(methodName, value, options);
		}

		/// <summary>Called on add, on Instantiate and whenever the active state may have changed.</summary>
		internal virtual void Refresh() { }

		internal override void DestroyNow() {
			if (this is Transform) { Debug.LogError("Can't destroy the Transform component of " + go._name); return; }
			var b = this as Behaviour;
			if (b != null) {
				if (b.live) { b.live = false; Engine.Send(b, "OnDisable"); }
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
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		/// <summary>Runs the routine to its first yield now; afterwards one step a frame, after Update.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine { owner = this, frame = Time.frameCount };
			c.stack.Push(routine);
			c.Step();
			if (!c.done) Engine.routines.Add(c);
			return c;
		}
		public void StopAllCoroutines() {
			foreach (var c in Engine.routines) if (c.owner == this) c.done = true;
		}
	}

	/// <summary>
	/// A running coroutine. Yielding null or any value waits one frame; yielding an IEnumerator runs
	/// it as a sub-coroutine; yielding a Coroutine waits until it ends. Stops when its behaviour is
	/// destroyed or its GameObject inactive.
	/// </summary>
	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int frame;
		internal bool done;

		internal bool Waiting { get { var c = wait as Coroutine; return c != null && !c.done; } }

		internal void Step() {
			while (stack.Count > 0) {
				if (owner == null || !owner.go.activeInHierarchy) break;
				var e = stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); break; }
				if (!more) { stack.Pop(); continue; }
				var sub = e.Current as IEnumerator;
				if (sub != null) { stack.Push(sub); continue; }
				wait = e.Current;
				return;
			}
			done = true;
		}
	}

	public class ScriptableObject : Object {
		public static ScriptableObject CreateInstance(Type type) {
			var o = (ScriptableObject)Activator.CreateInstance(type, true);
			o._name = "";
			Engine.Send(o, "Awake");
			Engine.Send(o, "OnEnable");
			return o;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
