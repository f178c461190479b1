/*
 * Draws input overlays after the camera renders. During a game it does this for every player ship
 * that has PlayerInput. Only when no game is running does it fall back to the builder's ship.
 */
using System.Linq;
using UnityEngine;

namespace ShipBuilder {
    /// <summary>
    /// Only necessary because Unity is stupid.
    /// </summary>
    [AddComponentMenu("Camera/Overlay Renderer")]
    public class OverlayRenderer : MonoBehaviour {
        public void OnPostRender() {
            if (GameLogic.Current != null) {
                foreach (ShipManager ship in GameLogic.Current.PlayerShips.Where(s => s.PlayerInput != null))
                    ship.PlayerInput.DrawInputOverlays();
            } else if (BuilderUI.Current != null && BuilderUI.Current.Ship != null && BuilderUI.Current.Ship.PlayerInput != null) {
                BuilderUI.Current.Ship.PlayerInput.DrawInputOverlays();
            }
        }
    }
}
