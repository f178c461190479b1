// A plain stand-in of the Unity engine (not the engine itself): GameObject, its components and
// its active state.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> comps = new List<Component>();
		internal bool activeFlag = true, keep, asset;
		readonly Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			_name = name;
			_transform = new Transform { go = this };
			comps.Add(_transform);
			Engine.objects.Add(this);
		}

		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return activeFlag; } }
		/// <summary>False for prefabs (Engine.NewPrefab) and everything under them.</summary>
		public bool activeInHierarchy { get { return !destroyed && ActiveChain && !_transform.root.go.asset; } }
		/// <summary>This and every parent active (prefabs included).</summary>
		internal bool ActiveChain { get { var p = _transform.parentT; return activeFlag && ((object)p == null || p.go.ActiveChain); } }
		/// <summary>Sends Awake (first time), OnEnable or OnDisable to the behaviours this changes.</summary>
		public void SetActive(bool value) {
			if (activeFlag == value) return;
			activeFlag = value;
			Refresh();
		}
		internal void Refresh() {
			foreach (var g in Tree())
				foreach (var c in g.comps.ToArray()) c.Refresh();
		}
		/// <summary>This object and its descendants, depth first.</summary>
		internal List<GameObject> Tree() {
			var r = new List<GameObject> { this };
			for (int i = 0; i < r.Count; i++)
				foreach (var ch in r[i]._transform.children) r.Add(ch.go);
			return r;
		}

		/// <summary>Adds what [RequireComponent] asks for first; Awake and OnEnable at once when active.</summary>
		public Component AddComponent(Type type) {
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.type != null && !rc.type.IsAssignableFrom(type) && GetComponent(rc.type) == null) AddComponent(rc.type);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			c.Refresh();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) {
			foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => comps.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

		/// <summary>This object's and its descendants' components; those of inactive objects only when asked.</summary>
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
			var r = new List<Component>();
			foreach (var g in Tree())
				if (includeInactive || g.ActiveChain)
					foreach (var c in g.comps) if (type.IsInstanceOfType(c)) r.Add(c);
			return r.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		public T GetComponentInChildren<T>() { var a = GetComponentsInChildren<T>(); return a.Length > 0 ? a[0] : default(T); }

		/// <summary>
		/// Calls the method by name (with value, or without parameters) on every MonoBehaviour of this
		/// object, disabled ones too.
		/// </summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool any = false;
			foreach (var c in comps.ToArray()) if (!c.destroyed && Engine.Send(c, methodName, value)) any = true;
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>Disables the whole hierarchy (OnDisable), then OnDestroy, then detaches it.</summary>
		internal override void DestroyNow() {
			var tree = Tree();
			foreach (var g in tree)
				foreach (var c in g.comps.ToArray()) {
					var b = c as Behaviour;
					if (b != null && b.live) { b.live = false; Engine.Send(b, "OnDisable"); }
				}
			foreach (var g in tree)
				foreach (var c in g.comps.ToArray()) {
					var b = c as Behaviour;
					if (b != null && b.awoken && !b.destroyed) Engine.Send(b, "OnDestroy");
				}
			foreach (var g in tree) {
				foreach (var c in g.comps) c.destroyed = true;
				g.destroyed = true;
			}
			var p = _transform.parentT;
			if ((object)p != null) p.children.Remove(_transform);
			_transform.parentT = null;
			Engine.objects.RemoveAll(g => g.destroyed);
		}
	}
}
