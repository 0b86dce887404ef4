/*
 * Immutable integer rectangle made of a position and a size; Empty has all fields zero.
 */
namespace ellaZa {
	public struct Rect {
		/// <summary>
		/// Empty (empty rectangle)
		/// </summary>
		public static readonly Rect Empty = new Rect();

		private readonly int x;
		private readonly int y;
		private readonly int width;
		private readonly int height;

		public int X {
			get { return x; }
		}

		public int Y {
			get { return y; }
		}

		public int Width {
			get { return width; }
		}

		public int Height {
			get { return height; }
		}

		/// <summary>
		/// Only an exact zero counts, so a negative width or height is not treated as empty.
		/// </summary>
		public bool IsEmpty {
			get { return Width == 0 || Height == 0; }
		}

		public Rect(int x, int y, int width, int height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
}
