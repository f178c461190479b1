using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ShipBuilder.Tests {
	public class NetworkTests : HostTest {
		/// <summary>Saves Scout (Cockpit, Thruster, Bullet Turret) in the builder, then hosts with it in the first slots.</summary>
		private static void Host(int slots) {
			Run("click Builder", "cell 0 0", "press left", "click Propulsion", "click Thruster", "cell 0 -1", "press left",
				"click Weapons", "click Bullet Turret", "cell 1 -1", "press left", "type Scout", "click Save",
				"click Main Menu", "click Multiplayer", "click Host");
			for (int i = 1; i <= slots; i++)
				Run("click Ship " + i + ": None", "click Scout");
		}

		[Fact]
		public void HostStartsTheGameWithTheChosenShip() {
			Host(1);
			// One frame, as the click's first: the RPC has loaded the game and holds the message queue.
			GUIRecord.QueueClick("Start Game");
			Engine.Frame();
			Assert.NotNull(GameLogic.Current);
			Assert.False(Network.isMessageQueueRunning);
			string screen = Run("frames 1");
			Assert.True(Network.isMessageQueueRunning);
			// The spawn RPC went out in group 1, which the loader does not hold.
			Assert.Equal(1, GameLogic.Current.networkView.group);
			Assert.Contains("parts 3 people 3", screen);
			ShipManager ship = ShipManager.AllShips.Single();
			Assert.Same(ship, GameLogic.Current.SelectedShip);
		}

		[Fact]
		public void JoinFailsOntoTheErrorScreenWhoseMainMenuReturns() {
			string screen = Run("click Multiplayer", "type 127.0.0.1", "click Join");
			Assert.Contains("Label \"Could not connect to 127.0.0.1: ConnectionFailed\"", screen);
			Assert.StartsWith("[MainMenu]", Run("click Main Menu"));
		}

		[Fact]
		public void MainMenuLeavesTheNetworkScreen() {
			Run("click Multiplayer", "click Host");
			Assert.StartsWith("[MainMenu]", Run("click Main Menu"));
			Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
		}

		[Fact]
		public void ASecondLevelLoaderDestroysItself() {
			Run("click Multiplayer");
			NetworkLevelLoader first = NetworkLevelLoader.Instance;
			Run("click Main Menu", "click Multiplayer");
			Assert.Same(first, UnityEngine.Object.FindObjectsOfType<NetworkLevelLoader>().Single());
		}

		/// <summary>Two ships in a match; the second plays another peer's copy: its ID is no longer this process's.</summary>
		private static ShipManager[] TwoShips() {
			Host(2);
			Run("click Start Game", "frames 5");
			ShipManager[] ships = ShipManager.AllShips.ToArray();
			ships[1].networkView.viewID = NetworkViewID.unassigned;
			return ships;
		}

		/// <summary>One state, stamped at the given time, written by one script and read by another.</summary>
		private static void Send(Action<BitStream, NetworkMessageInfo> write, Action<BitStream, NetworkMessageInfo> read, double time) {
			var stream = new BitStream(true);
			var info = new NetworkMessageInfo(time);
			write(stream, info);
			stream.StartReading();
			read(stream, info);
		}

		/// <summary>
		/// The writer at (0, -100) and then at (10, -100) 0.2 s later, now: the reader shows the state 0.1 s
		/// back, halfway; 0.2 s on it holds the latest, and a second later it leaves its transform be.
		/// </summary>
		private static void Sync(Transform writer, Transform reader, Action<BitStream, NetworkMessageInfo> write,
				Action<BitStream, NetworkMessageInfo> read, Action update) {
			double now = Network.time;
			writer.position = new Vector3(0, -100, 0);
			Send(write, read, now - 0.2);
			writer.position = new Vector3(10, -100, 0);
			Send(write, read, now);
			writer.position = new Vector3(0, 100, 0);
			update();
			Near(new Vector3(5, -100, 0), reader.position);
			Run("frames 12");
			reader.position = Vector3.zero;
			update();
			Near(new Vector3(10, -100, 0), reader.position);
			Run("frames 48");
			reader.position = Vector3.zero;
			update();
			Assert.Equal(Vector3.zero, reader.position);
		}

		private static void Near(Vector3 expected, Vector3 actual) {
			Assert.True(Vector3.Distance(expected, actual) < 0.001f, "expected " + expected + ", was " + actual);
		}

		[Fact]
		public void NetworkRigidbodyInterpolatesHoldsThenLetsGo() {
			ShipManager[] ships = TwoShips();
			NetworkRigidbody writer = ships[0].GetComponent<NetworkRigidbody>(), reader = ships[1].GetComponent<NetworkRigidbody>();
			Sync(writer.transform, reader.transform, writer.OnSerializeNetworkView, reader.OnSerializeNetworkView, reader.FixedUpdate0);
		}

		[Fact]
		public void NetworkTransformInterpolatesHoldsThenLetsGo() {
			Run("click Builder");
			Func<NetworkTransform> make = () => {
				var g = new GameObject("Synced");
				g.AddComponent<NetworkView>();
				return g.AddComponent<NetworkTransform>();
			};
			NetworkTransform writer = make(), reader = make();
			reader.networkView.viewID = NetworkViewID.unassigned;
			Sync(writer.transform, reader.transform, writer.OnSerializeNetworkView, reader.OnSerializeNetworkView, reader.Update0);
		}

		[Fact]
		public void ThrusterAndTurretStatesReachTheReader() {
			ShipManager[] ships = TwoShips();
			Thruster[] thrusters = ships.Select(s => s.GetComponentInChildren<Thruster>()).ToArray();
			TurretBase[] turrets = ships.Select(s => s.GetComponentInChildren<TurretBase>()).ToArray();
			thrusters[0].ActivationLevel = 0.75f;
			turrets[0].transform.rotation = Quaternion.Euler(0, 0, 40);
			turrets[0].AmmoConsumer.CurAmmo = 3;
			Send((s, i) => thrusters[0].OnSerializeNetworkView(s), (s, i) => thrusters[1].OnSerializeNetworkView(s), 0);
			Send((s, i) => turrets[0].OnSerializeNetworkView(s), (s, i) => turrets[1].OnSerializeNetworkView(s), 0);
			Assert.Equal(0.75f, thrusters[1].ActivationLevel);
			Assert.Equal(40, turrets[1].transform.rotation.eulerAngles.z, 3);
			Assert.Equal(3, turrets[1].AmmoConsumer.CurAmmo);
		}
	}
}
