// A plain stand-in of the Unity engine (not the engine itself): UnityEngine.Object with Unity's
// null semantics for destroyed objects, Instantiate's copy rules and (deferred) destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal string _name;
		internal bool destroyed;

		/// <summary>A component's name is its GameObject's name.</summary>
		public string name { get { return Named._name; } set { Named._name = value; } }
		Object Named { get { var c = this as Component; return c != null && (object)c.go != null ? c.go : this; } }

		static bool Dead(Object o) => (object)o == null || o.destroyed;
		/// <summary>A destroyed object compares equal to null, as in Unity.</summary>
		public static bool operator ==(Object x, Object y) {
			bool a = Dead(x), b = Dead(y);
			return a || b ? a && b : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => !Dead(exists);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static Object Instantiate(Object original) => Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);

		/// <summary>Destroys after the update loop (or at the end of the frame).</summary>
		public static void Destroy(Object obj) { if (!Dead(obj)) Engine.pendingDestroy.Add(obj); }
		public static void DestroyImmediate(Object obj) { if (!Dead(obj)) obj.DestroyNow(); }
		internal virtual void DestroyNow() { destroyed = true; }

		/// <summary>Keeps the object's root through Application.LoadLevel.</summary>
		public static void DontDestroyOnLoad(Object target) {
			var g = GameObjectOf(target);
			if (!Dead(g)) g.transform.root.go.keep = true;
		}
		static GameObject GameObjectOf(Object o) => o as GameObject ?? (o as Component)?.go;

		/// <summary>Live GameObjects and components of the type whose GameObject is active in hierarchy.</summary>
		public static Object[] FindObjectsOfType(Type type) {
			var r = new List<Object>();
			foreach (var g in Engine.objects)
				if (g.activeInHierarchy) {
					if (type.IsInstanceOfType(g)) r.Add(g);
					foreach (var c in g.comps) if (type.IsInstanceOfType(c)) r.Add(c);
				}
			return r.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);

		// ---- Instantiate ----

		static Object Clone(Object original, Vector3? pos, Quaternion? rot) {
			if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			var src = GameObjectOf(original);
			var root = CloneTree(src, map);
			root._name = src._name + "(Clone)";
			root.transform.lp = pos ?? src.transform.position;
			root.transform.lr = rot ?? src.transform.rotation;
			foreach (var pair in map) {
				if (!(pair.Key is Component) || pair.Key is Transform) continue;
				CopyFields(pair.Key, pair.Value, map, 0);
				var b = pair.Key as Behaviour;
				if (b != null) ((Behaviour)pair.Value)._enabled = b._enabled;
			}
			root.Refresh();
			return map[original];
		}

		static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map) {
			var g = new GameObject(s._name) { activeFlag = s.activeFlag, layer = s.layer, tag = s.tag };
			Transform st = s.transform, t = g.transform;
			map[s] = g; map[st] = t;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			foreach (var c in s.comps) {
				if (c is Transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g; g.comps.Add(n); map[c] = n;
			}
			foreach (var ch in st.children) {
				var cg = CloneTree(ch.go, map);
				cg.transform.parentT = t; t.children.Add(cg.transform);
			}
			return g;
		}

		static bool Core(Type t) {
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(GameObject) || t == typeof(Transform) || t == typeof(object);
		}

		/// <summary>
		/// Copies the serialised fields: of game types the public ones (not static, readonly or
		/// [NonSerialized]); of engine (UnityEngine) types every instance field that is not readonly.
		/// Values of kinds Unity does not serialise (dictionaries, sets, delegates ...) keep what the
		/// new instance's initialisers gave.
		/// </summary>
		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth) {
			for (var t = from.GetType(); t != null && !Core(t); t = t.BaseType) {
				bool engine = t.Namespace == "UnityEngine";
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!engine && !f.IsPublic)) continue;
					object v;
					if (CopyValue(f.GetValue(from), f.FieldType, map, depth, out v)) f.SetValue(to, v);
				}
			}
		}

		static bool CopyValue(object v, Type t, Dictionary<Object, Object> map, int depth, out object r) {
			r = v;
			if (t.IsValueType || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) {
				Object m;
				if (v != null && map.TryGetValue((Object)v, out m)) r = m;
				return true;
			}
			bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
			if (t.IsArray || list) {
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				object probe;
				if (!CopyValue(null, et, map, depth, out probe)) return false;
				if (v == null) return true;
				var src = (IList)v;
				IList dst = t.IsArray ? (IList)Array.CreateInstance(et, src.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < src.Count; i++) {
					object e;
					CopyValue(src[i], et, map, depth, out e);
					if (t.IsArray) dst[i] = e; else dst.Add(e);
				}
				r = dst;
				return true;
			}
			// A [Serializable] class of the game's own is copied by value, as Unity does (to depth 7).
			if (t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.FullName != null && !t.FullName.StartsWith("System") && t.GetConstructor(Type.EmptyTypes) != null) {
				if (v == null || depth >= 7) { r = null; return true; }
				r = Activator.CreateInstance(v.GetType());
				CopyFields(v, r, map, depth + 1);
				return true;
			}
			return false;
		}
	}
}
