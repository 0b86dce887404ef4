/*
 * Shows a skeleton as a list and as a drawn overlay, and ties them together through a selected
 * node and a highlighted node. Only nodes with children are listed, hit-tested or drawn. Moving
 * the mouse over the image or the list sets the highlight, and clicking the image sets the
 * selection. Each change redraws the overlay and raises its event. Mouse positions on the image
 * are mapped into drawing coordinates using the overlay bounds, their centre and a scale that
 * `UpdateBounds` and the size-changed handler keep current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Views
{
    internal sealed partial class BoneListView : UserControl
    {
		/// <summary>
		/// The change callback routes every assignment, from code or from a binding, through
		/// OnSelectedItemChanged.
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
			nameof(SelectedItem),
			typeof(BoneNode),
			typeof(BoneListView),
			new PropertyMetadata(OnSelectedItemPropertyChanged)
		);

		public BoneListView()
		{
			InitializeComponent();
		}

		IReadOnlyCollection<BoneNode> items = new BoneNode[] { };
		public IReadOnlyCollection<BoneNode> Items
		{
			get { return items; }
			set
			{
				items = value;
				// The same HasChildren filter is used for drawing and hit testing, so the list and
				// the overlay show the same nodes.
				BoneList.ItemsSource = Items.Where(node => node.HasChildren).ToArray();

				// Drops a highlight or selection that is not in the new set, so the overlay never
				// draws a stale node.
				if (GetHighlightedItem() != null && !items.Contains(GetHighlightedItem()))
					SetHighlightedItem(null);

				if (SelectedItem != null && !items.Contains(SelectedItem))
					SelectedItem = null;

				// The overlay is redrawn before the bounds are read, because UpdateBounds takes
				// them from OverlayDrawing, which includes these geometries.
				UpdateOverlay();

				UpdateBounds();
			}
		}


		public Geometry BodyGeometry
		{
			get { return BodyDrawing.Geometry; }
			set
			{
				BodyDrawing.Geometry = value;
				UpdateBounds();
			}
		}

		public BoneNode SelectedItem
		{
			get { return (BoneNode)GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		EventHandler selectedItemChanged;
		public event EventHandler SelectedItemChanged
		{
			add { selectedItemChanged += value; }
			remove { selectedItemChanged -= value; }
		}

		static void OnSelectedItemPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			BoneListView view = (BoneListView)sender;
			view.OnSelectedItemChanged();
		}

		BoneNode highlightedItem = null;
		public BoneNode GetHighlightedItem()
		{
			return highlightedItem;
		}


		void SetHighlightedItem(BoneNode item)
		{
			if (item != highlightedItem)
			{
				var previous = highlightedItem;
				highlightedItem = item;
				OnHighlightChanged(previous);
			}
		}

		EventHandler highlightChanged;
		public event EventHandler HighlightChanged
		{
			add { highlightChanged += value; }
			remove { highlightChanged -= value; }
		}

		void OnSelectedItemChanged()
		{
			UpdateOverlay();

			if (SelectedItem != null)
				BoneList.ScrollIntoView(SelectedItem);

			cytaRia.DelegateHelper.RaiseEvent(this, selectedItemChanged);
		}

		/// <summary>
		/// Moves the IsHighlighted flag from the previous node to the new one, so at most one node
		/// carries it.
		/// </summary>
		void OnHighlightChanged(BoneNode previous)
		{
			UpdateOverlay();

			if (previous != null)
				previous.IsHighlighted = false;

			if (GetHighlightedItem() != null)
			{
				GetHighlightedItem().IsHighlighted = true;

				BoneList.ScrollIntoView(GetHighlightedItem());
			}

			cytaRia.DelegateHelper.RaiseEvent(this, highlightChanged);
		}

		void UpdateOverlay()
		{
			UpdateBoneGeometries();

			// When the selected node is also highlighted, the selection drawing is cleared so the
			// node is drawn only once, in the highlight style.
			SetItemGeometry(SelectedItem == GetHighlightedItem() ? null : SelectedItem, SelectedBonesDrawing, SelectedJointsDrawing);
			SetItemGeometry(GetHighlightedItem(), HighlightedBonesDrawing, HighlightedJointsDrawing);
		}

		void UpdateBoneGeometries()
		{
			// Leaves out the selected and highlighted nodes, which SetItemGeometry draws in their
			// own drawings, so none is drawn twice.
			var otherNodes =
				from node in Items
				where node.HasChildren && node != SelectedItem && node != GetHighlightedItem()
				select node;

			BonesDrawing.Geometry =
				new GeometryGroup
				{
					Children = new GeometryCollection(otherNodes.SelectMany(node => node.BoneGeometries)),
					FillRule = FillRule.Nonzero,
				};

			var joints = from node in otherNodes select node.sqg;

			JointsDrawing.Geometry =
				new GeometryGroup
				{
					Children = new GeometryCollection(joints),
				};
		}



		static void SetItemGeometry(BoneNode item, GeometryDrawing bonesDrawing, GeometryDrawing jointsDrawing)
		{
			if (item == null)
			{
				bonesDrawing.Geometry = null;
				jointsDrawing.Geometry = null;
				return;
			}

			jointsDrawing.Geometry = item.sqg;
			bonesDrawing.Geometry = new GeometryGroup { Children = new GeometryCollection(item.BoneGeometries), FillRule = FillRule.Nonzero };
		}


		void UpdateBounds()
		{
			bounds = OverlayDrawing.Bounds;
			boundsCenter = ((Vector)bounds.TopLeft + (Vector)bounds.BottomRight) / 2;
			OnImageSizeChanged(this, null);
		}

		Rect bounds;
		Vector boundsCenter;
		Vector imageCenter;
		double scale = 1;


		/// <summary>
		/// Picks the larger ratio so the whole drawing fits the image: bounds 200×100 on a 100×100
		/// image gives scale max(2, 1) = 2. A zero-sized image keeps the old scale and centre,
		/// which avoids a division by zero.
		/// </summary>
		void OnImageSizeChanged(object sender, SizeChangedEventArgs args)
		{
			if (BoneImage.ActualWidth > 0 && BoneImage.ActualHeight > 0)
			{
				scale = Math.Max(bounds.Width / BoneImage.ActualWidth, bounds.Height / BoneImage.ActualHeight);
				imageCenter = new Vector(BoneImage.ActualWidth / 2, BoneImage.ActualHeight / 2);
			}
		}

		void OnImageMouseMove(object sender, MouseEventArgs args)
		{
			SetHighlightedItem(HitTestImage(args));
		}

		void OnImageMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			SelectedItem = HitTestImage(args);
		}

		void OnMouseLeaveClearHighlight(object sender, MouseEventArgs args)
		{
			SetHighlightedItem(null);
		}

		/// <summary>
		/// Prefers the first candidate for which sqo holds, then the first for which sqp holds.
		/// Returns null if neither holds.
		/// </summary>
		BoneNode HitTestImage(MouseEventArgs args)
		{
			var point = ToDrawingPoint(args);

			var hits = from node in Items
					where node.HasChildren
					where node.sqn(point)
					select node;

			return
				hits.FirstOrDefault(node => node.sqo(point))
				?? hits.FirstOrDefault(node => node.sqp(point));
		}

		/// <summary>
		/// Example: image 100×100 (centre 50,50), mouse at (60,50), scale 2, bounds centre (100,50)
		/// gives (100 + 10·2, 50) = (120,50).
		/// </summary>
		Point ToDrawingPoint(MouseEventArgs args)
		{
			var position = (Vector)args.GetPosition(BoneImage);
			return (Point)(boundsCenter + ((position - imageCenter) * scale));
		}

		void OnListMouseMove(object sender, MouseEventArgs args)
		{
			SetHighlightedItem(HitTestList(args));
		}

		BoneNode HitTestList(MouseEventArgs args)
		{
			Point position = args.GetPosition(BoneList);

			DependencyObject hit = BoneList.InputHitTest(position) as DependencyObject;
			if (hit != null)
			{
				// The hit element is usually a child inside the item template, so the code walks
				// up to the containing ListBoxItem, whose DataContext is the node.
				ListBoxItem listItem = hit as ListBoxItem
					?? zensaNix.ControlHelper.FindVisualAncestor<ListBoxItem>(hit);
				if (listItem != null)
					return (BoneNode)listItem.DataContext;
			}
			return null;
		}
	}


	/// <summary>
	/// true becomes 1 and false becomes 0, and any nonzero int converts back to true. An input of
	/// another type makes the cast throw.
	/// </summary>
	public sealed class BoolToIntConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			=> (bool)value ? 1 : 0;

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			=> (int)value != 0;
	}
}
