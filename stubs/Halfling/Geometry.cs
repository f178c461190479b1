// A small replacement of the Halfling utility library, written from its callers in src/.
using System;

namespace Halfling.Geometry.Dim2
{
	/// <summary>A grid cell; equal when column and row are equal.</summary>
	public readonly struct ColRow : IEquatable<ColRow>
	{
		public readonly int Column;
		public readonly int Row;
		public ColRow(int column, int row)
		{
			Column = column;
			Row = row;
		}
		public bool Equals(ColRow other) { return Column == other.Column && Row == other.Row; }
		public override bool Equals(object obj) { return obj is ColRow && Equals((ColRow)obj); }
		public override int GetHashCode() { return HashCode.Combine(Column, Row); }
		public static bool operator ==(ColRow a, ColRow b) { return a.Equals(b); }
		public static bool operator !=(ColRow a, ColRow b) { return !a.Equals(b); }
		public override string ToString() { return "(" + Column + "," + Row + ")"; }
	}

	/// <summary>
	/// Cells X..Right-1 by Y..Top-1 (Left is X, Bottom is Y). Setting an edge moves only that edge.
	/// </summary>
	public struct IntRect
	{
		public IntRect(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
		public int X { get; private set; }
		public int Y { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int Left
		{
			get { return X; }
			set { Width += X - value; X = value; }
		}
		public int Bottom
		{
			get { return Y; }
			set { Height += Y - value; Y = value; }
		}
		public int Right
		{
			get { return X + Width; }
			set { Width = value - X; }
		}
		public int Top
		{
			get { return Y + Height; }
			set { Height = value - Y; }
		}
		public override string ToString() { return "(" + X + "," + Y + "," + Width + "," + Height + ")"; }
	}
}
