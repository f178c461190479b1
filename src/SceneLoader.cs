using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Opens the game's scenes. What a scene needs from the one before is left in static members,
	/// which outlive the load.
	/// </summary>
	public static class SceneLoader {
		/// <summary>
		/// The ship files of the match the Game scene starts, one per ship; GameLogic reads them.
		/// </summary>
		public static string[] GameShipFilepaths;

		/// <summary>
		/// True for the single-player test of a ship from the builder, false for a network match.
		/// </summary>
		public static bool GameSinglePlayer;

		public static void LoadMainMenu() {
			Application.LoadLevel("MainMenu");
		}

		/// <summary>
		/// A null path opens the builder with an empty ship; otherwise BuilderUI.Start2 loads the
		/// file.
		/// </summary>
		public static void LoadBuilder(string filepath) {
			BuilderUI.LoadShipAtFilepath = filepath;
			Application.LoadLevel("Builder");
		}

		public static void LoadNetworkMenu() {
			Application.LoadLevel("NetworkMenu");
		}

		public static void LoadGame(string filepath, bool singlePlayer) {
			LoadGame(new[] { filepath }, singlePlayer);
		}

		public static void LoadGame(string[] filepaths, bool singlePlayer) {
			GameShipFilepaths = filepaths;
			GameSinglePlayer = singlePlayer;
			Application.LoadLevel("Game");
		}

		/// <summary>
		/// The message the error screen shows; its scene hands it to the ErrorMenuUI.
		/// </summary>
		public static string ErrorMessage;

		public static void LoadErrorMenu(string message) {
			ErrorMessage = message;
			Application.LoadLevel("ErrorMenu");
		}
	}
}
