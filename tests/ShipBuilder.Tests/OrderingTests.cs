/*
 * Logs the slot methods the ordered behaviours' controller calls on small recorder behaviours, and
 * checks their order. Lower slot numbers run first across behaviours, and Start comes before
 * Update. Disabled or destroyed behaviours get no updates. A behaviour added mid-frame gets Awake
 * and OnEnable at once, but Start and Update only next frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ShipBuilder.Tests {
	/// <summary>
	/// The ordered behaviours' rules, seen through small recording behaviours added to an object of
	/// the builder scene (the scene has the controller).
	/// </summary>
	public class OrderingTests : HostTest {
		/// <summary>
		/// Static so every recorder's Note reaches it; it outlives each test, so Fixture clears it.
		/// </summary>
		private static readonly List<string> Log = new List<string>();

		private class Recorder : OrderedBehavior {
			protected void Note(string slot) { Log.Add(GetType().Name + "." + slot); }
		}

		private class Early : Recorder {
			public void Awake0() { Note("Awake0"); }
			public void OnEnable0() { Note("OnEnable0"); }
			public void Update0() { Note("Update0"); }
		}

		private class Late : Recorder {
			public void Awake1() { Note("Awake1"); }
			public void OnEnable1() { Note("OnEnable1"); }
			public void Start0() { Note("Start0"); }
			public void Update2() { Note("Update2"); }
		}

		/// <summary>Adds a Late to its object in its first Update.</summary>
		private class Spawner : Recorder {
			public void Update0() {
				Note("Update0");
				// Without this check Spawner would add another Late every frame.
				if (GetComponent<Late>() == null)
					gameObject.AddComponent<Late>();
			}
		}

		private static GameObject Fixture() {
			Run("click Builder");
			Log.Clear();
			return new GameObject("Fixture");
		}

		[Fact]
		public void UpdateSlotsRunInOrderAcrossBehavioursAfterStart() {
			GameObject go = Fixture();
			go.AddComponent<Late>();
			go.AddComponent<Early>();
			// Drops the Awake and OnEnable entries of the two additions; Late was added first, yet
			// Early.Update0 still precedes Late.Update2.
			Log.Clear();
			Run("frames 1");
			Assert.Equal(new[] { "Late.Start0", "Early.Update0", "Late.Update2" }, Log);
		}

		[Fact]
		public void DisabledBehaviourSkipsUpdatesUntilEnabledAndDestroyedOneStops() {
			Early early = Fixture().AddComponent<Early>();
			System.Func<int> updates = () => Log.Count(e => e == "Early.Update0");
			Run("frames 1");
			early.enabled = false;
			Run("frames 2");
			// One update from the first frame, none in the two disabled ones.
			Assert.Equal(1, updates());
			early.enabled = true;
			Run("frames 1");
			Assert.Equal(2, updates());
			Object.DestroyImmediate(early);
			Run("frames 2");
			Assert.Equal(2, updates());
		}

		[Fact]
		public void CallRegisteredDuringAPhaseRunsOnlyAfterItUntilUnregistered() {
			GameObject go = Fixture();
			go.AddComponent<Spawner>();
			Run("frames 1");
			// Late, added inside Spawner.Update0, gets its Awake and OnEnable slots that frame but
			// Start and Update only the next.
			Assert.Equal(new[] { "Spawner.Update0", "Late.Awake1", "Late.OnEnable1" }, Log);
			Log.Clear();
			Run("frames 1");
			Assert.Equal(new[] { "Late.Start0", "Spawner.Update0", "Late.Update2" }, Log);
			OrderedBehaviorController.Instance.UnregisterUpdateCall(go.GetComponent<Late>().Update2, 2);
			Log.Clear();
			Run("frames 1");
			Assert.Equal(new[] { "Spawner.Update0" }, Log);
		}

		[Fact]
		public void InstantiatedHierarchyGetsItsAwakeThenOnEnableSlotsInOrder() {
			GameObject parent = Fixture();
			parent.AddComponent<Late>();
			new GameObject("Child").AddComponent<Early>().transform.parent = parent.transform;
			Log.Clear();
			// No frame runs here: Instantiate makes the calls itself, every Awake slot before any
			// OnEnable slot.
			OrderedBehavior.Instantiate(parent);
			Assert.Equal(new[] { "Early.Awake0", "Late.Awake1", "Early.OnEnable0", "Late.OnEnable1" }, Log);
		}
	}
}
