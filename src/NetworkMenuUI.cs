/*
 * The multiplayer lobby: while disconnected it offers hosting or joining the typed address, and in
 * any state it lets the player pick a slot of NetworkLevelLoader's ship paths and fill it with a
 * .ship file from the working directory. Only the server can start the game.
 */
using System.IO;
using UnityEngine;

namespace ShipBuilder {
    /// <summary>
    /// The multiplayer screen: host or join a game, pick a ship file for each of the
    /// NetworkLevelLoader's slots, and, on the server, start the game.
    /// </summary>
    [AddComponentMenu("Menu/Network Menu UI")]
    public class NetworkMenuUI : MonoBehaviour {
        public string Address = "127.0.0.1";

        /// <summary>
        /// Index into LoadShipsAtFilepaths that the None and file buttons write to.
        /// </summary>
        private int _slot;

        public void OnGUI() {
            if (Network.peerType == NetworkPeerType.Disconnected) {
                if (GUILayout.Button("Host")) {
                    // Set before the server starts, since GameLogic allocates one view ID per ship
                    // it sends.
                    Network.minimumAllocatableViewIDs = Constants.Global.MinimumAllocatableViewIDs;
                    Network.InitializeServer(Constants.Global.MaxServerConnections, Constants.Global.ServerPort, false);
                }
                Address = GUILayout.TextField(Address);
                if (GUILayout.Button("Join"))
                    Network.Connect(Address, Constants.Global.ServerPort);
            }

            // A slot is picked, then a file button fills it.
            string[] slots = NetworkLevelLoader.Instance.LoadShipsAtFilepaths;
            for (int i = 0; i < slots.Length; i++) {
                string name = slots[i] != null ? Path.GetFileNameWithoutExtension(slots[i]) : "None";
                // Clicking another slot's toggle returns true and moves _slot there; the selected
                // one stays selected.
                if (GUILayout.Toggle(_slot == i, "Ship " + (i + 1) + ": " + name, "Button"))
                    _slot = i;
            }
            if (GUILayout.Button("None"))
                slots[_slot] = null;
            // Rescanned every GUI pass; slots keep the full path, which GameLogic reads back.
            foreach (string file in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.ship"))
                if (GUILayout.Button(Path.GetFileNameWithoutExtension(file)))
                    slots[_slot] = file;

            if (Network.isServer && GUILayout.Button("Start Game"))
                NetworkLevelLoader.Instance.LoadGame();
            if (GUILayout.Button("Main Menu")) {
                Network.Disconnect();
                SceneLoader.LoadMainMenu();
            }
        }

        public void OnFailedToConnect(NetworkConnectionError error) {
            SceneLoader.LoadErrorMenu("Could not connect to " + Address + ": " + error);
        }
    }
}
