using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Runs a match in the Game scene: spawns the ships SceneLoader.LoadGame named, knows which are
	/// this player's, and draws the match's buttons. Its NetworkView carries the spawn RPC.
	/// </summary>
	[AddComponentMenu("Game/Game Logic")]
	public class GameLogic : OrderedBehavior {
		/// <summary>
		/// Null outside a match.
		/// </summary>
		public static GameLogic Current { get; private set; }

		/// <summary>
		/// Ships are spaced this far apart: each player's along x, the allegiances along y.
		/// </summary>
		public float SpawnSpacing = 30;

		public bool AutoFire { get; private set; }
		public int ShotsFired { get; set; }

		/// <summary>
		/// Each peer plays its own player number (the server 0, clients 1, 2 ...), kept below
		/// MaxAllegiances; single player is 0.
		/// </summary>
		public int LocalAllegiance {
			get { return Network.isClient ? Mathf.Min(int.Parse(Network.player.ToString()), Constants.Global.MaxAllegiances - 1) : 0; }
		}

		/// <summary>
		/// This player's ships: its own allegiance and owned here, pieces split off them included.
		/// </summary>
		public IEnumerable<ShipManager> PlayerShips {
			get { return ShipManager.AllShips.Where(s => s != null && s.Allegiance == LocalAllegiance && s.networkView.isMine); }
		}

		public ShipManager SelectedShip {
			get { return PlayerShips.FirstOrDefault(s => s.Exists); }
		}

		public void Awake0() {
			// Group 1 is left running while the loader holds group 0, so the spawn RPC of Start0
			// reaches the other peers.
			networkView.group = 1;
		}

		public override void OnEnable() {
			base.OnEnable();
			if (Current == null)
				Current = this;
		}

		public override void OnDisable() {
			base.OnDisable();
			if (Current == this)
				Current = null;
		}

		/// <summary>
		/// Single player loads each file here; in a match each player sends its own ships to every
		/// peer, under view IDs it allocated, so each owns its ships.
		/// </summary>
		public void Start0() {
			foreach (string filepath in SceneLoader.GameShipFilepaths ?? new string[0]) {
				if (filepath == null)
					continue;
				if (SceneLoader.GameSinglePlayer) {
					ShipManager ship = SpawnShip(LocalAllegiance);
					ship.LoadFromFile(filepath);
					ship.UpdateAllegianceColors();
				} else {
					networkView.RPC("SpawnShipRPC", RPCMode.All, Network.AllocateViewID(), LocalAllegiance, File.ReadAllText(filepath));
				}
			}
		}

		[RPC]
		private void SpawnShipRPC(NetworkViewID viewID, int allegiance, string shipText) {
			ShipManager ship = SpawnShip(allegiance);
			ship.networkView.viewID = viewID;
			ship.LoadFromString(shipText);
			ship.UpdateAllegianceColors();
		}

		private ShipManager SpawnShip(int allegiance) {
			int count = ShipManager.AllShips.Count(s => s != null && s.Allegiance == allegiance);
			var position = new Vector3(count * SpawnSpacing, allegiance * SpawnSpacing, 0);
			var ship = (ShipManager)OrderedBehavior.Instantiate(Constants.Global.EmptyShipPrefab, position, Quaternion.identity);
			ship.Allegiance = allegiance;
			return ship;
		}

		public void OnGUI() {
			if (GUILayout.Button("Main Menu")) {
				Network.Disconnect();
				SceneLoader.LoadMainMenu();
			}
			AutoFire = GUILayout.Toggle(AutoFire, "Auto Fire", "Button");
			GUILayout.Label("Shots fired: " + ShotsFired);
		}
	}
}
