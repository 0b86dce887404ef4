/*
 * Builds a hexagonal palette of HexCell buttons on a canvas when the control is constructed. It
 * places a centre cell, then recursively adds and cross-links six-way neighbours, and colours the
 * cells outward from a white centre. Clicking a cell stores that cell's colour and raises the
 * colour-changed handlers, which are added and removed with a compare-exchange loop.
 * SetSelectedColor only stores the value: it raises nothing and marks no cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace App.Views
{
    public sealed partial class HexColorPicker : UserControl
	{
		public HexColorPicker()
		{
			InitializeComponent();

			BuildCells();
		}


		Color selectedColor;


		public Color GetSelectedColor()
		{
			return selectedColor;
		}

		public void SetSelectedColor(Color color)
		{
			selectedColor = color;
		}


		EventHandler<ColorChangedEventArgs> colorChanged;

		/// <summary>
		/// Combines the handler with a snapshot and retries whenever another thread has replaced
		/// the field between the read and the exchange.
		/// </summary>
		public void AddColorChangedHandler(EventHandler<ColorChangedEventArgs> handler)
		{
			EventHandler<ColorChangedEventArgs> current = colorChanged;
			EventHandler<ColorChangedEventArgs> expected;
			do
			{
				expected = current;
				EventHandler<ColorChangedEventArgs> combined = (EventHandler<ColorChangedEventArgs>)Delegate.Combine(expected, handler);
				current = Interlocked.CompareExchange(ref colorChanged, combined, expected);
			}
			while (current != expected);
		}

		public void RemoveColorChangedHandler(EventHandler<ColorChangedEventArgs> handler)
		{
			EventHandler<ColorChangedEventArgs> current = colorChanged;
			EventHandler<ColorChangedEventArgs> expected;
			do
			{
				expected = current;
				EventHandler<ColorChangedEventArgs> reduced = (EventHandler<ColorChangedEventArgs>)Delegate.Remove(expected, handler);
				current = Interlocked.CompareExchange(ref colorChanged, reduced, expected);
			}
			while (current != expected);
		}





		HexCell centerCell;

		void BuildCells()
		{
			// `FindResource` throws if the key is missing, and `as` yields null if the resource is
			// not a Style.
			centerCell = new HexCell(FindResource(StringTable.pxg(1111069664)) as Style);

			Canvas.SetLeft(centerCell, HexCanvas.Width / 2);
			Canvas.SetTop(centerCell, HexCanvas.Height / 2);
			HexCanvas.Children.Add(centerCell);

			centerCell.Click += OnCellClick;
			AddNeighbors(centerCell, 1);

			ColorCells();
		}




		/// <summary>
		/// Slot i lies at angle i·60° and distance HexCell.shf, and recursion stops once depth
		/// passes 6. Each new neighbour at j links back through its opposite slot, (j+3)%6. It also
		/// takes the two cells it shares with this cell: for j = 0, its slot 2 gets this cell's
		/// slot 1 and its slot 4 gets slot 5. When the recursion reaches that neighbour, those
		/// slots are already filled, so no cell is created there.
		/// </summary>
		void AddNeighbors(HexCell cell, int depth)
		{
			if (depth > 6)
				return;

			for (int i = 0; i < 6; i++)
				if (cell.shl()[i] == null)
				{
					var neighbor = new HexCell(FindResource(StringTable.pxg(1111069664)) as Style);

					double left = Canvas.GetLeft(cell) + HexCell.shf * Math.Cos(i * Math.PI / 3);
					double top = Canvas.GetTop(cell) + HexCell.shf * Math.Sin(i * Math.PI / 3);
					Canvas.SetLeft(neighbor, left);
					Canvas.SetTop(neighbor, top);

					HexCanvas.Children.Add(neighbor);

					cell.shl()[i] = neighbor;
					neighbor.Click += OnCellClick;
				}

			for (int j = 0; j < 6; j++)
			{
				var neighbor = cell.shl()[j];
				if (neighbor != null)
				{
					int opposite = (j + 3) % 6;
					neighbor.shl()[opposite] = cell;

					int next = (j + 1) % 6;
					int nextOfNeighbor = (j + 2) % 6;
					int previous = (j + 5) % 6;
					int previousOfNeighbor = (j + 4) % 6;
					neighbor.shl()[nextOfNeighbor] = cell.shl()[next];
					neighbor.shl()[previousOfNeighbor] = cell.shl()[previous];
				}
			}

			for (int i = 0; i < 6; i++)
				AddNeighbors(cell.shl()[i], depth + 1);
		}


		void ColorCells()
		{
			centerCell.shk(Color.FromScRgb(1f, 1f, 1f, 1));

			ColorNeighbors(centerCell);


			// Clears the shg flags that the colouring used, leaving every cell false. The foreach
			// cast assumes every canvas child is a HexCell.
			foreach (HexCell cell in HexCanvas.Children)
				cell.shg = false;
		}

		/// <summary>
		/// Each uncoloured neighbour gets this cell's colour shifted by one sixth according to its
		/// direction. Two channels (or one) rise until they pass 0.99, and after that the others
		/// fall, clamped to 0–1. From white (1,1,1), direction 0 gives (5/6, 1, 1) and direction 1
		/// gives (5/6, 5/6, 1).
		/// </summary>
		void ColorNeighbors(HexCell cell)
		{
			float step = 1 / 6f;
			float threshold = .99f;

			// Neighbours are marked when coloured and recursed into only after all six are done,
			// so no cell is coloured twice.
			List<HexCell> colored = new List<HexCell>(6);

			for (int i = 0; i < 6; i++)
			{
				var neighbor = cell.shl()[i];

				if (neighbor != null)
				{
					if (!neighbor.shg)
					{
						var color = cell.shj();

						switch (i)
						{
						case 0:
							if (color.ScG < threshold && color.ScB < threshold)
							{
								color.ScG = Math.Min(Math.Max(0, color.ScG + step), 1);
								color.ScB = Math.Min(Math.Max(0, color.ScB + step), 1);
							}
							else
								color.ScR = Math.Min(Math.Max(0, color.ScR - step), 1);
							break;

						case 1:
							if (color.ScB < threshold)
								color.ScB = Math.Min(Math.Max(0, color.ScB + step), 1);
							else
							{
								color.ScR = Math.Min(Math.Max(0, color.ScR - step), 1);
								color.ScG = Math.Min(Math.Max(0, color.ScG - step), 1);
							}
							break;

						case 2:
							if (color.ScR < threshold && color.ScB < threshold)
							{
								color.ScR = Math.Min(Math.Max(0, color.ScR + step), 1);
								color.ScB = Math.Min(Math.Max(0, color.ScB + step), 1);
							}
							else
								color.ScG = Math.Min(Math.Max(0, color.ScG - step), 1);
							break;

						case 3:
							if (color.ScR < threshold)
								color.ScR = Math.Min(Math.Max(0, color.ScR + step), 1);
							else
							{
								color.ScG = Math.Min(Math.Max(0, color.ScG - step), 1);
								color.ScB = Math.Min(Math.Max(0, color.ScB - step), 1);
							}
							break;

						case 4:
							if (color.ScR < threshold && color.ScG < threshold)
							{
								color.ScR = Math.Min(Math.Max(0, color.ScR + step), 1);
								color.ScG = Math.Min(Math.Max(0, color.ScG + step), 1);
							}
							else
								color.ScB = Math.Min(Math.Max(0, color.ScB - step), 1);
							break;

						case 5:
							if (color.ScG < threshold)
								color.ScG = Math.Min(Math.Max(0, color.ScG + step), 1);
							else
							{
								color.ScR = Math.Min(Math.Max(0, color.ScR - step), 1);
								color.ScB = Math.Min(Math.Max(0, color.ScB - step), 1);
							}
							break;
						}

						neighbor.shk(color);
						neighbor.shg = true;
						colored.Add(neighbor);
					}
				}
			}

			cell.shg = true;

			foreach (HexCell next in colored)
				ColorNeighbors(next);
		}


		/// <summary>
		/// The cell that raised Click supplies the new colour.
		/// </summary>
		void OnCellClick(object sender, RoutedEventArgs args)
		{
			HexCell cell = sender as HexCell;
			selectedColor = cell.shj();
			RaiseColorChanged();
		}


		void RaiseColorChanged()
		{
			if (colorChanged != null)
				colorChanged(this, new ColorChangedEventArgs(selectedColor));
		}

	}
}
