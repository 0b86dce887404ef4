using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// Replacement for ToolBarTray which allows a button to hide its label.
    /// When toolbars won't fit in the space available, it will hide one or more labels (using attached property PriorityToolBarTray.ShowLabels) 
    /// by order of importance (attached property PriorityToolBarTray.Importance).
    /// </summary>
    public sealed class PriorityToolBarTray : ToolBarTray
    {
        static readonly DependencyPropertyKey ShowLabelsPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("ShowLabels", typeof(bool), typeof(PriorityToolBarTray), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowLabelsProperty =
            ShowLabelsPropertyKey.DependencyProperty;

        /// <summary>
        /// The measure of the toolbar is invalidated only when some label visibility really
        /// changed, which avoids needless layout passes.
        /// </summary>
        private static void SetShowLabels(ToolBar element, bool value)
        {
            element.SetValue(ShowLabelsPropertyKey, value);
            if (ChangeVisibilityOnLabels(element, value ? Visibility.Visible : Visibility.Collapsed))
                element.InvalidateMeasure();
        }

        /// <summary>
        /// Recursively find labels (object with IsLabel attached property is true) under target parent and change their visiblity.
        /// return true if any label was found.
        /// </summary>
        private static bool ChangeVisibilityOnLabels(DependencyObject parent, Visibility visibility)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var element = child as UIElement;
                if (element != null)
                {
                    bool found2 = false;
                    bool isLabel = GetIsLabel(element);
                    if (isLabel && element.Visibility != visibility)
                    {
                        element.Visibility = visibility;
                        found2 = true;
                    }
                    // recursively search children labels if current is visible
                    if (element.Visibility != Visibility.Collapsed)
                        found2 |= ChangeVisibilityOnLabels(element, visibility);
                    // Measure is invalidated on each ancestor of a changed label so the new size
                    // propagates up to the toolbar.
                    if (found2)
                    {
                        element.InvalidateMeasure();
                        found = true;
                    }
                }
                else
                {
                    // can't do anything for non-element, just recursively search children labels
                    found |= ChangeVisibilityOnLabels(child, visibility);
                }
            }
            return found;
        }

        public static bool GetShowLabels(ToolBar element)
        {
            return (bool)element.GetValue(ShowLabelsProperty);
        }

        public static readonly DependencyProperty IsLabelProperty =
            DependencyProperty.RegisterAttached("IsLabel", typeof(bool), typeof(PriorityToolBarTray), new PropertyMetadata(false));

        public static void SetIsLabel(UIElement element, bool value)
        {
            element.SetValue(IsLabelProperty, value);
        }
        public static bool GetIsLabel(UIElement element)
        {
            return (bool)element.GetValue(IsLabelProperty);
        }

        // Importance of a toolbar's labels: toolbars with lower importance lose their labels first
        public static readonly DependencyProperty ImportanceProperty =
            DependencyProperty.RegisterAttached("Importance", typeof(int), typeof(PriorityToolBarTray), new PropertyMetadata(0));

        public static void SetImportance(ToolBar element, int value)
        {
            element.SetValue(ImportanceProperty, value);
        }
        public static int GetImportance(ToolBar element)
        {
            return (int)element.GetValue(ImportanceProperty);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var direction = Orientation == Orientation.Vertical ? new Func<Size, double>(sz => sz.Height) : new Func<Size, double>(sz => sz.Width);
            // With infinite space there is nothing to fit, so labels keep their current state.
            var targetSize = direction(constraint); // if toolbartray is inside a collapsed panel (e.g. scrollviewer) constraint is infinity
            if (!double.IsPositiveInfinity(targetSize))
            {
                foreach (var toolBar in ToolBars)
                {
                    // compute all labels visibility first, then shrink depending on how much space is missing
                    SetShowLabels(toolBar, true);
                }
                var currentSize = SumAllToolBarSize(direction);
                // if toolbartray should actually shrink
                while (currentSize > targetSize)
                {
                    // Stops once every visible toolbar is icon only; the tray may still overflow
                    // then.
                    if (!RemoveLabelsForLastToolBar())
                        // there's no more toolbar left to have their label hidden, still need to show them!
                        break;
                    currentSize = SumAllToolBarSize(direction);
                }
            }

            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Measures each toolbar with unbounded space, so the sum is the size it wants along the
        /// tray's orientation, not what it is given.
        /// </summary>
        double SumAllToolBarSize(Func<Size, double> direction)
        {
            ToolBar tb;
            double totalSize = 0;
            foreach (var item in ToolBars)
            {
                tb = item;
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                totalSize += direction(tb.DesiredSize);
            }
            return totalSize;
        }

        /// <summary>
        /// Hide the labels of the least important toolbar amongst toolbars which are still showing text, in this toolbartray
        /// Return true if a toolbar was changed to showing icon only.
        /// </summary>
        bool RemoveLabelsForLastToolBar()
        {
            // Only visible toolbars still showing labels are candidates; among equal importance,
            // OrderBy keeps the order of the ToolBars collection.
            var target = ToolBars.Where(t => t.IsVisible && GetShowLabels(t)).OrderBy(t => GetImportance(t)).FirstOrDefault();
            if (target != null)
                SetShowLabels(target, false);
            return target != null;
        }
    }
}
