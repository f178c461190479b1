/*
 * Shows the stored error message on every GUI pass, with a button that returns to the main menu
 * through SceneLoader.
 */
using UnityEngine;

namespace ShipBuilder {
    [AddComponentMenu("Menu/Error Menu UI")]
    public class ErrorMenuUI : MonoBehaviour {
        public string ErrorMessage;

        public void OnGUI() {
            GUILayout.Label(ErrorMessage);
            if (GUILayout.Button("Main Menu"))
                SceneLoader.LoadMainMenu();
        }
    }
}
