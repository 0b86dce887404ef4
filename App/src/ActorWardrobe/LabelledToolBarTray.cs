using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ActorWardrobe
{
    /// <summary>
    /// Contains methods to show the label of ToolBar items when there is enough space in the ToolBarTray
    /// </summary>
    public sealed class LabelledToolBarTray : System.Windows.Controls.ToolBarTray
    {
        /// <summary>
        /// Read-only attached property: only this class can change it, and it defaults to true so
        /// labels show until space runs short.
        /// </summary>
        private static readonly DependencyPropertyKey ShowLabelsKey = DependencyProperty.RegisterAttachedReadOnly("ShowLabels", typeof(bool), typeof(LabelledToolBarTray), new PropertyMetadata(true));
        /// <summary>
        /// DependencyProperty holding the display state of the label of ToolBar items
        /// </summary>
        public static readonly DependencyProperty ShowLabelsProperty = ShowLabelsKey.DependencyProperty;
        /// <summary>
        /// Modifies the label ToolBar items visibility state for a given ToolBar
        /// </summary>
        static void SetShowLabels(System.Windows.Controls.ToolBar obj, bool value)
        {
            obj.SetValue(ShowLabelsKey, value);
            // The measure is invalidated only when some label really changed visibility, so no
            // extra layout passes run.
            if (UpdateLabelVisibility(obj, value ? Visibility.Visible : Visibility.Collapsed))
                obj.InvalidateMeasure();
        }
        /// <summary>
        /// Walks the visual tree and sets every element marked IsLabel to the given visibility.
        /// Returns true if anything below changed.
        /// </summary>
        static bool UpdateLabelVisibility(DependencyObject obj, Visibility visibility)
        {
            bool wasUpdated = false;
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                var childUIElement = child as UIElement;
                //If the child is not a UIElement, recurse over its children, until we find ui elements
                if (childUIElement != null)
                {
                    bool childUpdated = false;
                    if (GetIsLabel(childUIElement) && childUIElement.Visibility != visibility)
                    {
                        childUIElement.Visibility = visibility;
                        childUpdated = true;
                    }

                    // Collapsed subtrees are not searched; their labels are updated when they
                    // become visible and the tray measures again.
                    if (childUIElement.Visibility != Visibility.Collapsed)
                    {
                        childUpdated |= UpdateLabelVisibility(childUIElement, visibility);
                    }
                    // Each ancestor on the path to a changed label is invalidated, so its size is
                    // measured again.
                    if (childUpdated)
                    {
                        childUIElement.InvalidateMeasure();
                        wasUpdated = true;
                    }
                }
                else
                {
                    // Non-UIElement visuals have no Visibility of their own, but their children
                    // are still searched.
                    wasUpdated |= UpdateLabelVisibility(child, visibility);
                }
            }
            return wasUpdated;
        }

        /// <summary>
        /// Gets a boolean that controls whether the labels of the ToolBar items are visible or not
        /// </summary>
        public static bool GetShowLabels(System.Windows.Controls.ToolBar obj)
        {
            return (bool)obj.GetValue(ShowLabelsProperty);
        }

        #region ToolBar
        /// <summary>
        /// DependencyProperty that determines whether or not the label of a toolbar item is shown
        /// </summary>
        public static readonly DependencyProperty IsLabelProperty = DependencyProperty.RegisterAttached("IsLabel", typeof(bool), typeof(LabelledToolBarTray), new PropertyMetadata(false));
        /// <summary>
        /// Sets whether or not the label of a toolbar item will be shown
        /// </summary>
        public static void SetIsLabel(UIElement obj, bool value)
        {
            obj.SetValue(IsLabelProperty, value);
        }
        /// <summary>
        /// Gets whether or not the label of a toolbar item is shown
        /// </summary>
        public static bool GetIsLabel(UIElement obj)
        {
            return (bool)obj.GetValue(IsLabelProperty);
        }
        #endregion
        #region ToolBar
        /// <summary>
        /// DependencyProperty that sets the importance of a toolbar item. The higher the value the less likely a toolbar item will hide its label 
        /// </summary>
        public static readonly DependencyProperty ImportanceProperty = DependencyProperty.RegisterAttached("Importance", typeof(int), typeof(LabelledToolBarTray), new PropertyMetadata(0));
        /// <summary>
        /// Modifies the importance for a given toolbar item. The higher the value the less likely a toolbar item will hide its label
        /// </summary>
        static public void SetImportance(System.Windows.Controls.ToolBar obj, int value)
        {
            obj.SetValue(ImportanceProperty, value);
        }
        /// <summary>
        /// Gets the importance for a given toolbar item. The higher the value the less likely a toolbar item will hide its label
        /// </summary>
        static public int GetImportance(System.Windows.Controls.ToolBar obj)
        {
            return (int)obj.GetValue(ImportanceProperty);
        }
        #endregion

        /// <summary>
        /// This methods decides whether to show the labels of ToolBar items based on the ToolBar items width and Visibility
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Func<Size, double> getSize;
            if (Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                getSize = v => v.Width;
            }
            else
            {
                getSize = v => v.Height;
            }

            double desiderAvailableSize = getSize(availableSize);
            //If the size is infinity, we dont have to recalculate.
            if (!double.IsPositiveInfinity(desiderAvailableSize))
            {
                // All labels are shown first so that each pass starts from full width. Otherwise
                // labels hidden in an earlier, narrower layout would never come back.
                foreach (var bar in ToolBars)
                {
                    SetShowLabels(bar, true);
                }
                double actualSize = GetSizeOfVisibleItems(getSize);
                // Labels are hidden one toolbar at a time until the total fits. The loop stops
                // when no toolbar is left to shrink, even if it still overflows.
                while (actualSize > desiderAvailableSize)
                {
                    if (!HideOneItem())
                    {
                        break;
                    }
                    actualSize = GetSizeOfVisibleItems(getSize);
                }
            }
            return base.MeasureOverride(availableSize);
        }

        private double GetSizeOfVisibleItems(Func<Size, double> getSize)
        {
            double totalSize = 0;
            foreach (var bar in ToolBars)
            {
                // Measured with unlimited space so that DesiredSize is each toolbar's natural
                // size, not one already squeezed by the tray.
                bar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                totalSize += getSize(bar.DesiredSize);
            }
            
            return totalSize;
        }
        private bool HideOneItem()
        {
            // The visible toolbar with the lowest Importance that still shows labels loses them
            // first. Among equal values, OrderBy keeps the ToolBars order.
            var toolbars = ToolBars.Where(t => t.IsVisible && GetShowLabels(t)).OrderBy(t => GetImportance(t));
            var toolbarToHide = toolbars.FirstOrDefault();
            if (toolbarToHide != null)
            {
                SetShowLabels(toolbarToHide, false);
            }
            return toolbarToHide != null;
        }
    }
}
