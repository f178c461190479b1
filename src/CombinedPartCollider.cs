using System.Collections.Generic;
using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// One box collider over a rectangle of the ship's cells, made by ColliderManager.
	/// </summary>
	[AddComponentMenu("Ship/Combined Part Collider")]
	public class CombinedPartCollider : ShipComponent {
		public int Column { get; set; }
		public int Row { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		/// <summary>
		/// Places this object at the centre of the rectangle in the ship's frame (cells are one
		/// unit) and sizes its BoxCollider to cover it.
		/// </summary>
		public void RefreshCollider() {
			BoxCollider box = GetComponent<BoxCollider>();
			if (box == null)
				box = gameObject.AddComponent<BoxCollider>();
			transform.position = Ship.transform.TransformPoint(new Vector3(Column + Width / 2f, Row + Height / 2f, 0));
			transform.rotation = Ship.transform.rotation;
			box.center = Vector3.zero;
			box.size = new Vector3(Width, Height, 1);
		}

		public IEnumerable<ColRow> ColRowGrid() {
			for (int c = Column; c < Column + Width; c++)
				for (int r = Row; r < Row + Height; r++)
					yield return new ColRow(c, r);
		}

		/// <summary>
		/// The cell of the rectangle at a world point; a point outside (a contact on the box's
		/// surface) gives the nearest cell of the rectangle.
		/// </summary>
		public ColRow GetContactColRow(Vector3 point) {
			ColRow cr = Ship.ColRowAtWorldPoint(point);
			int column = Mathf.Min(Mathf.Max(cr.Column, Column), Column + Width - 1);
			int row = Mathf.Min(Mathf.Max(cr.Row, Row), Row + Height - 1);
			return new ColRow(column, row);
		}
	}
}
