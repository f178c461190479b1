using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Tints its renderer with its ship's allegiance colour.
	/// </summary>
	[AddComponentMenu("Ship/Allegiance Recolorize")]
	public class AllegianceRecolorize : ShipComponent {
		/// <summary>
		/// One colour per allegiance, 0 to 3.
		/// </summary>
		public Color[] AllegianceColors = {
			new Color(0.4f, 0.6f, 1f, 1f),
			new Color(1f, 0.4f, 0.4f, 1f),
			new Color(0.4f, 1f, 0.4f, 1f),
			new Color(1f, 1f, 0.4f, 1f)
		};

		/// <summary>
		/// Reading Renderer.material gives this renderer its own copy, so other parts keep their
		/// colour.
		/// </summary>
		public void UpdateAllegianceColor() {
			Renderer r = GetComponent<Renderer>();
			if (r == null || r.sharedMaterial == null || Ship == null || AllegianceColors.Length == 0)
				return;
			r.material.color = AllegianceColors[Ship.Allegiance % AllegianceColors.Length];
		}
	}
}
