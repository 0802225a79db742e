using System;
using UnityEngine;

namespace CardLibrary {

	/// <summary>
	/// An axis-aligned frame: X and Y are its lower left corner.
	/// </summary>
	public class Rectangle {

		public Rectangle() {
		}

		public Rectangle(double x, double y, double width, double height) {
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}

		public double X { get; set; }

		public double Y { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }

		/// <summary>
		/// Grows this frame in place to the smallest one holding both.
		/// </summary>
		public void MergeWith(Rectangle r) {
			double left = Math.Min (this.X, r.X);
			double bottom = Math.Min (this.Y, r.Y);
			double right = Math.Max (this.X + this.Width, r.X + r.Width);
			double top = Math.Max (this.Y + this.Height, r.Y + r.Height);

			this.X = left;
			this.Y = bottom;
			this.Width = right - left;
			this.Height = top - bottom;
		}

		/// <summary>
		/// True when the two frames share any area; frames that only touch do not overlap.
		/// </summary>
		public bool OverlapsRectangle(Rectangle r) {
			return this.X < r.X + r.Width && r.X < this.X + this.Width
				&& this.Y < r.Y + r.Height && r.Y < this.Y + this.Height;
		}

		/// <summary>
		/// True when the share of r's area lying inside this frame is at least threshold (0 to 1).
		/// </summary>
		public bool OverlapsRectangle(Rectangle r, double threshold) {
			double width = Math.Min (this.X + this.Width, r.X + r.Width) - Math.Max (this.X, r.X);
			double height = Math.Min (this.Y + this.Height, r.Y + r.Height) - Math.Max (this.Y, r.Y);
			double area = Math.Max (width, 0) * Math.Max (height, 0);

			return area >= threshold * r.Width * r.Height;
		}

		public bool ContainsPoint(Vector2 point) {
			return point.x >= this.X && point.x <= this.X + this.Width
				&& point.y >= this.Y && point.y <= this.Y + this.Height;
		}
	}
}
