using System.Linq;
using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Shows where the builder's selected part would go: its cells are centred on the cell under
	/// the mouse (rounding down for even sizes), turned by Rotation.
	/// </summary>
	[AddComponentMenu("Builder/Builder Shadow")]
	public class BuilderShadow : OrderedBehavior {
		/// <summary>
		/// The bottom-left cell the part would take.
		/// </summary>
		public int Column { get; private set; }
		public int Row { get; private set; }

		/// <summary>
		/// Quarter turns counter-clockwise; BoundRotation brings it back into 0 to 3.
		/// </summary>
		public int Rotation { get; set; }

		/// <summary>
		/// The part this is the shadow of, set by BuilderUI.
		/// </summary>
		public ShipPart OriginalPrefab { get; set; }

		public void Update0() {
			FollowMouse();
		}

		public void BoundRotation() {
			Rotation = (Rotation % 4 + 4) % 4;
		}

		/// <summary>
		/// Every cell inside BuilderUI's borders (right and top exclusive) and free, and the ship
		/// below its limit for the part's type.
		/// </summary>
		public bool CanPlaceHere() {
			// Followed here too, so the answer is for where the mouse is now, whichever Update0
			// runs first.
			FollowMouse();
			BuilderUI ui = BuilderUI.Current;
			if (ui == null || ui.Ship == null || OriginalPrefab == null)
				return false;
			PartManager parts = ui.Ship.Parts;
			IntRect rect = Footprint;
			if (rect.Left < ui.LeftBorder || rect.Right > ui.RightBorder || rect.Bottom < ui.BottomBorder || rect.Top > ui.TopBorder)
				return false;
			for (int c = rect.Left; c < rect.Right; c++)
				for (int r = rect.Bottom; r < rect.Top; r++)
					if (parts.GetPartAt(c, r) != null)
						return false;
			PartLimitType type = OriginalPrefab.LimitByType;
			return type == PartLimitType.None || parts.Count(p => p.LimitByType == type) < Constants.Global.GetPartLimit(type);
		}

		private IntRect Footprint {
			get {
				int w = Rotation % 2 == 0 ? OriginalPrefab.Width : OriginalPrefab.Height;
				int h = Rotation % 2 == 0 ? OriginalPrefab.Height : OriginalPrefab.Width;
				return new IntRect(Column, Row, w, h);
			}
		}

		private void FollowMouse() {
			BuilderUI ui = BuilderUI.Current;
			if (ui == null || ui.Ship == null || OriginalPrefab == null)
				return;
			ColRow cr = ui.Ship.ColRowAtScreenPoint(Input.mousePosition);
			IntRect rect = Footprint;
			Column = cr.Column - (rect.Width - 1) / 2;
			Row = cr.Row - (rect.Height - 1) / 2;
			Transform ship = ui.Ship.transform;
			transform.position = ship.TransformPoint(new Vector3(Column + rect.Width / 2f, Row + rect.Height / 2f, OriginalPrefab.transform.localPosition.z));
			transform.rotation = ship.rotation * Quaternion.AngleAxis(90 * Rotation, new Vector3(0, 0, 1));
		}
	}
}
