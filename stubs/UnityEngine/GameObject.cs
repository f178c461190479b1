// A plain stand-in of the Unity engine (not the engine itself): GameObject, its components and
// its active state.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> comps = new List<Component>();
		internal bool activeFlag = true, keep, asset;
		readonly Transform _transform;

		public GameObject(string name) {
			_name = name;
			_transform = new Transform { go = this };
			comps.Add(_transform);
			Engine.objects.Add(this);
		}

		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public Transform transform { get { return _transform; } }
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
				if (!rc.type.IsAssignableFrom(type) && GetComponent(rc.type) == null) AddComponent(rc.type);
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

		/// <summary>This object's and its descendants' components, but not those of inactive objects.</summary>
		public T[] GetComponentsInChildren<T>() {
			var r = new List<T>();
			foreach (var g in Tree())
				if (g.ActiveChain)
					foreach (var c in g.comps) if (c is T) r.Add((T)(object)c);
			return r.ToArray();
		}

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
				foreach (var c in g.comps.ToArray()) (c as Behaviour)?.Disable();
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
