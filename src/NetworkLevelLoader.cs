using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Used for manual file loading. File loading disables RPC calls, so we use plain old network messages
/// to stay in sync during file loading.
/// </summary>
namespace ShipBuilder {
    [AddComponentMenu("Misc/Network Level Loader")]
    [RequireComponent(typeof(NetworkView))]
    public class NetworkLevelLoader : MonoBehaviour {
        /// <summary>
        /// Single surviving instance; later duplicates destroy themselves in Awake.
        /// </summary>
        public static NetworkLevelLoader Instance { get; private set; }

        [NonSerialized]
        public string[] LoadShipsAtFilepaths;
        
        private int _lastLevelPrefix;
        private bool _isLoadingLevel;
        
        public void Awake() {
            if (Instance != null) {
                // A second loader coming from a newly loaded scene is discarded so the persistent
                // one keeps its state.
                Destroy(gameObject);
            } else {
                Instance = this;
                // Persist through scene loading within the game
                transform.parent = null;
                // Detaching from the parent is required first, since DontDestroyOnLoad keeps only
                // root objects.
                DontDestroyOnLoad(gameObject);

                // Group 1 is left running when group 0 sending is paused during loading.
                networkView.group = 1;
                // One file path slot per ship a player may field.
                LoadShipsAtFilepaths = new string[Constants.Global.MaxShipsPerPlayer];
            }
        }

        public void LoadGame() {
            // The prefix is bumped each load so messages from the previous level are discarded by
            // clients.
            if (!_isLoadingLevel)
                networkView.RPC("LoadGameRPC", RPCMode.All, _lastLevelPrefix + 1);
        }

        [RPC]
        private IEnumerator LoadGameRPC(int levelPrefix) {
            // Guards against a second load arriving while one is still running on this machine.
            if (!_isLoadingLevel) {
                // Set wait flag to prevent being called again until done
                _isLoadingLevel = true;
                _lastLevelPrefix = levelPrefix;

                // Disable all networking during loading. Messages will be received during loading, though,
                // but are delayed at the end of this function.
                Network.SetSendingEnabled(0, false);
                // Queued messages are held, not dropped, until the queue is resumed after loading.
                Network.isMessageQueueRunning = false;

                // Set the level prefix
                Network.SetLevelPrefix(levelPrefix);

                // Load the level
                SceneLoader.LoadGame(LoadShipsAtFilepaths, singlePlayer: false);
                
                // Loading is done, wait for isDoneLoading to proceed
                yield return 1;
                
                // Level loading done, restore networking
                Network.isMessageQueueRunning = true;
                // Resuming only after a frame has passed lets the new scene finish before delayed
                // messages are processed.
                Network.SetSendingEnabled(0, true);

                // Reset wait flag
                _isLoadingLevel = false;
            }
        }
    }
}
