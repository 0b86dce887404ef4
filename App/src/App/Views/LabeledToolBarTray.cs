/*
 * A toolbar tray that, when its length along its orientation is bounded, first shows labels on
 * every toolbar. It then collapses labels one toolbar at a time, lowest importance first, until
 * the toolbars' summed natural lengths fit or no visible toolbar still shows labels. Elements are
 * marked as labels with an attached flag. Toggling a toolbar's read-only show-labels value walks
 * its visual tree, sets the visibility of marked elements and invalidates measure along each
 * changed path.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
	public sealed class LabeledToolBarTray : ToolBarTray
	{
		/// <summary>
		/// Read-only attached value, default true, that can only be changed through the key in
		/// SetShowLabels.
		/// </summary>
		private static readonly DependencyPropertyKey ShowLabelsPropertyKey = DependencyProperty.RegisterAttachedReadOnly(ResourceStrings4.GetString(-194583959), typeof(bool), typeof(LabeledToolBarTray), new PropertyMetadata(true));

		public static readonly DependencyProperty ShowLabelsProperty = LabeledToolBarTray.ShowLabelsPropertyKey.DependencyProperty;

		public static readonly DependencyProperty IsLabelProperty = DependencyProperty.RegisterAttached(ResourceStrings4.GetString(-194583942), typeof(bool), typeof(LabeledToolBarTray), new PropertyMetadata(false));

		/// <summary>
		/// Toolbars with lower values lose their labels first; the default is 0.
		/// </summary>
		public static readonly DependencyProperty ImportanceProperty = DependencyProperty.RegisterAttached(ResourceStrings4.GetString(-194583928), typeof(int), typeof(LabeledToolBarTray), new PropertyMetadata(0));

		private static void SetShowLabels(ToolBar toolBar, bool value)
		{
			toolBar.SetValue(LabeledToolBarTray.ShowLabelsPropertyKey, value);
			Visibility visibility = (value ? Visibility.Visible : Visibility.Collapsed);
			// The toolbar is invalidated only when some label actually changed visibility, which
			// avoids extra measure passes.
			if (LabeledToolBarTray.SetLabelVisibility(toolBar, visibility))
			{
				toolBar.InvalidateMeasure();
			}
		}

		private static bool SetLabelVisibility(DependencyObject parent, Visibility visibility)
		{
			bool changed = false;
			int count = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < count; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child is UIElement uIElement)
				{
					bool childChanged = false;
					if (GetIsLabel(uIElement) && uIElement.Visibility != visibility)
					{
						uIElement.Visibility = visibility;
						childChanged = true;
					}
					// Collapsed subtrees, including a label just collapsed, are not visited, so
					// labels nested inside them keep their state.
					if (uIElement.Visibility != Visibility.Collapsed)
					{
						childChanged |= LabeledToolBarTray.SetLabelVisibility(uIElement, visibility);
					}
					if (childChanged)
					{
						uIElement.InvalidateMeasure();
						changed = true;
					}
				}
				else
				{
					// Non-UIElement visuals are walked through but cannot be invalidated
					// themselves.
					changed |= LabeledToolBarTray.SetLabelVisibility(child, visibility);
				}
			}
			return changed;
		}

		public static bool GetShowLabels(ToolBar toolBar)
		{
			return (bool)toolBar.GetValue(LabeledToolBarTray.ShowLabelsProperty);
		}

		public static void SetIsLabel(UIElement element, bool value)
		{
			element.SetValue(LabeledToolBarTray.IsLabelProperty, value);
		}

		public static bool GetIsLabel(UIElement element)
		{
			return (bool)element.GetValue(LabeledToolBarTray.IsLabelProperty);
		}

		public static void SetImportance(ToolBar toolBar, int value)
		{
			toolBar.SetValue(LabeledToolBarTray.ImportanceProperty, value);
		}

		public static int GetImportance(ToolBar toolBar)
		{
			return (int)toolBar.GetValue(LabeledToolBarTray.ImportanceProperty);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			Func<Size, double> lengthSelector = ((base.Orientation == Orientation.Horizontal) ? ((Size v) => v.Width) : ((Size v) => v.Height));
			double available = lengthSelector(constraint);
			// With unbounded length, labels are left in whatever state the last bounded measure
			// set.
			if (!double.IsPositiveInfinity(available))
			{
				foreach (ToolBar toolBar in base.ToolBars)
				{
					LabeledToolBarTray.SetShowLabels(toolBar, value: true);
				}
				double num = MeasureToolBars(lengthSelector);
				// Example: available 300 and toolbars measuring 200 and 180 give 380, so the less
				// important toolbar's labels collapse and all are remeasured. Each pass removes
				// labels from one toolbar, so the loop runs at most once per toolbar.
				while (num > available && HideLeastImportantLabels())
				{
					num = MeasureToolBars(lengthSelector);
				}
			}
			return base.MeasureOverride(constraint);
		}

		private double MeasureToolBars(Func<Size, double> lengthSelector)
		{
			double num = 0.0;
			foreach (ToolBar toolBar in base.ToolBars)
			{
				// Infinite space makes DesiredSize the natural size rather than a clipped one.
				toolBar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				num += lengthSelector(toolBar.DesiredSize);
			}
			return num;
		}

		private bool HideLeastImportantLabels()
		{
			// OrderBy is stable, so among equal importance the earliest toolbar in ToolBars loses
			// its labels first.
			ToolBar toolBar = (from t in base.ToolBars.Where(delegate(ToolBar t)
				{
					if (t.IsVisible)
					{
						return LabeledToolBarTray.GetShowLabels(t);
					}
					return false;
				})
				orderby LabeledToolBarTray.GetImportance(t)
				select t).FirstOrDefault();
			if (toolBar != null)
			{
				LabeledToolBarTray.SetShowLabels(toolBar, value: false);
			}
			return toolBar != null;
		}
	}
}
