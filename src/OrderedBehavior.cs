using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using Object = UnityEngine.Object;

namespace ShipBuilder {
	/// <summary>
	/// Any parameterless void method fits this callback.
	/// </summary>
	public delegate void OrderedEventCall();

	/// <summary>
	/// Base of the ordered scripts: hands the subclass's public methods named in the controller's
	/// event arrays (Awake0, OnEnable1, Update2 ...) to OrderedBehaviorController, so every slot 0
	/// runs before any slot 1. Until the controller is ReadyForAwake nothing happens; its Start
	/// calls Awake and OnEnable again.
	/// </summary>
	public class OrderedBehavior : MonoBehaviour {
		/// <summary>
		/// Above zero while InstantiateWithoutAwakeEnable copies, so the copies' own Awake and
		/// OnEnable leave their slots to AwakeEnableInOrder.
		/// </summary>
		private static int _holdAwakeEnable;

		/// <summary>
		/// The controller this behavior's Start and update slots are registered with. A new scene
		/// brings a new controller, and they are registered with it again.
		/// </summary>
		[NonSerialized] private OrderedBehaviorController _controller;

		private static OrderedBehaviorController ReadyController {
			get {
				OrderedBehaviorController c = OrderedBehaviorController.Instance;
				return c != null && c.ReadyForAwake ? c : null;
			}
		}

		public virtual void Awake() {
			OrderedBehaviorController c = ReadyController;
			if (c != null && _holdAwakeEnable == 0)
				AwakeOnce(c);
		}

		/// <summary>
		/// Runs the OnEnable slots on every enable. While the controller is loading they are
		/// registered with it, which runs them in order with everyone else's.
		/// </summary>
		public virtual void OnEnable() {
			OrderedBehaviorController c = ReadyController;
			if (c == null || _holdAwakeEnable > 0)
				return;
			// Also covers subclasses that hide Awake (Thruster): Unity then calls only theirs.
			AwakeOnce(c);
			if (c.IsLoading)
				Register(c.OnEnableEvents, c.RegisterOnEnableCall);
			else
				CallInOrder(new List<OrderedBehavior> { this }, c.OnEnableEvents, true);
		}

		/// <summary>
		/// Overrides call this first. Nothing is unregistered: the controller skips disabled
		/// behaviors, and the next OnEnable runs the OnEnable slots again.
		/// </summary>
		public virtual void OnDisable() {
		}

		/// <summary>
		/// Like Object.Instantiate, but the copy's Awake slots run in order (every slot 0 of the
		/// hierarchy before slot 1), then its OnEnable slots.
		/// </summary>
		public static new Object Instantiate(Object original) {
			Object copy = InstantiateWithoutAwakeEnable(original, null);
			AwakeEnableInOrder(TransformOf(copy));
			return copy;
		}

		public static new Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			Object copy = InstantiateWithoutAwakeEnable(original, null);
			Transform t = TransformOf(copy);
			t.position = position;
			t.rotation = rotation;
			AwakeEnableInOrder(t);
			return copy;
		}

		/// <summary>
		/// Copies original under parent without running the copy's ordered slots, so the caller can
		/// set it up first; AwakeEnableInOrder runs them afterwards.
		/// </summary>
		public static T InstantiateWithoutAwakeEnable<T>(T original, Transform parent) where T : Object {
			T copy;
			_holdAwakeEnable++;
			try {
				copy = (T)Object.Instantiate(original);
			} finally {
				_holdAwakeEnable--;
			}
			if (parent != null)
				TransformOf(copy).parent = parent;
			return copy;
		}

		/// <summary>
		/// Runs the Awake slots of every ordered behavior under root that has not had them yet, all
		/// slot 0 before slot 1, then the OnEnable slots of the enabled ones. Before the controller
		/// is ready this does nothing: its Start wakes them with the rest of the scene.
		/// </summary>
		public static void AwakeEnableInOrder(Component root) {
			OrderedBehaviorController c = ReadyController;
			if (c == null)
				return;
			var fresh = new List<OrderedBehavior>();
			foreach (OrderedBehavior behavior in root.GetComponentsInChildren<OrderedBehavior>())
				if (behavior.Claim(c))
					fresh.Add(behavior);
			CallInOrder(fresh, c.AwakeEvents, false);
			CallInOrder(fresh, c.OnEnableEvents, true);
		}

		/// <summary>
		/// Registers the Start and update slots once per controller; false if already done.
		/// </summary>
		private bool Claim(OrderedBehaviorController c) {
			if (_controller == c)
				return false;
			_controller = c;
			Register(c.StartEvents, c.RegisterStartCall);
			Register(c.UpdateEvents, c.RegisterUpdateCall);
			Register(c.LateUpdateEvents, c.RegisterLateUpdateCall);
			Register(c.FixedUpdateEvents, c.RegisterFixedUpdateCall);
			return true;
		}

		private void AwakeOnce(OrderedBehaviorController c) {
			if (!Claim(c))
				return;
			if (c.IsLoading)
				Register(c.AwakeEvents, c.RegisterAwakeCall);
			else
				CallInOrder(new List<OrderedBehavior> { this }, c.AwakeEvents, false);
		}

		private void Register(string[] events, Action<OrderedEventCall, int> register) {
			for (int i = 0; i < events.Length; i++) {
				OrderedEventCall call = GetCall(events[i]);
				if (call != null)
					register(call, i);
			}
		}

		/// <summary>
		/// Destroyed behaviors are skipped, as the controller does.
		/// </summary>
		private static void CallInOrder(List<OrderedBehavior> behaviors, string[] events, bool onlyEnabled) {
			foreach (string name in events) {
				foreach (OrderedBehavior behavior in behaviors) {
					if (behavior == null || (onlyEnabled && !behavior.enabled))
						continue;
					OrderedEventCall call = behavior.GetCall(name);
					if (call != null)
						call();
				}
			}
		}

		/// <summary>
		/// The most derived public parameterless void method of that name, bound to this; null if
		/// the subclass has none.
		/// </summary>
		private OrderedEventCall GetCall(string name) {
			for (Type t = GetType(); t != null && t != typeof(OrderedBehavior); t = t.BaseType) {
				MethodInfo m = t.GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null && m.ReturnType == typeof(void))
					return (OrderedEventCall)Delegate.CreateDelegate(typeof(OrderedEventCall), this, m);
			}
			return null;
		}

		private static Transform TransformOf(Object obj) {
			var go = obj as GameObject;
			return go != null ? go.transform : ((Component)obj).transform;
		}
	}
}
