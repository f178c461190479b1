/*
 * Each GUI pass draws three buttons: one opens the builder with no argument, one opens the network
 * menu, and one quits.
 */
using UnityEngine;

namespace ShipBuilder
{
    [AddComponentMenu("Menu/Main Menu UI")]
    public class MainMenuUI : MonoBehaviour
    {
        public void OnGUI()
        {
            if (GUILayout.Button("Builder"))
                SceneLoader.LoadBuilder(null);
            if (GUILayout.Button("Multiplayer"))
                SceneLoader.LoadNetworkMenu();
            if (GUILayout.Button("Quit"))
                Application.Quit();
        }
    }
}
