using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;


namespace App.CameraControls
{
    ///
    /// Tool bar tray which hides the labels of its toolbars when they do not fit.
    /// 
    public sealed class LabelledToolBarTray : ToolBarTray
    {
        /// <summary>
        /// Read-only so only the tray decides label visibility. It defaults to true, labels shown.
        /// </summary>
        private static readonly DependencyPropertyKey ShowLabelsPropertyKey = DependencyProperty.RegisterAttachedReadOnly(StringTable.dqn(563309097), typeof(bool), typeof(LabelledToolBarTray), new PropertyMetadata(true));

        /// 
        /// Labels visibility.
        /// 
        public static readonly DependencyProperty ShowLabelsProperty = ShowLabelsPropertyKey.DependencyProperty;

        ///  
        /// Labels visibility.  
        ///  
        private static void SetShowLabels(ToolBar toolBar, bool value)
        {
            toolBar.SetValue(ShowLabelsPropertyKey, value);
			// Measure is invalidated only when some label's visibility actually changed, avoiding
			// needless re-layout.
			if(((SetLabelsVisibility(toolBar, (value) == (true) ? (Visibility.Visible) : (Visibility.Collapsed))) == (true))) { 
                toolBar.InvalidateMeasure();
            }
        }

        ///  
        /// Labels visibility.  
        ///  
        private static bool SetLabelsVisibility(DependencyObject parent, Visibility visibility)
        {
			bool changed=false;
				// Walks the visual tree, so labels appear only after the toolbar's template has
				// been applied. Before that there are no children and nothing changes.
				for(int index=0, count=VisualTreeHelper.GetChildrenCount(parent);index<count;index++) {
					DependencyObject child=VisualTreeHelper.GetChild(parent, index);
					UIElement element=child as UIElement;
					bool elementChanged=false;
					if((null) != (element)) { 
                    if ((((GetIsLabel(element)) == (true))) && ((element.Visibility) != (visibility)))
                    {
                        element.Visibility = visibility;
                        elementChanged = true;
                    }
                    // Collapsed subtrees are not descended. Labels inside a collapsed element keep
                    // their state until it becomes visible and a later measure pass reaches them.
                    if (((element.Visibility) != (Visibility.Collapsed)))
                        elementChanged |= SetLabelsVisibility(element, visibility);

                    if (elementChanged)
                    {
                        // Each element on the path to a changed label is invalidated so its cached
                        // size is recomputed.
                        element.InvalidateMeasure();
                        changed = true;
                    }
					}
					else
                    changed |= SetLabelsVisibility(child, visibility);
				}
				return changed;
		}

		/// 
		/// Labels visibility.
		/// 
		public static bool GetShowLabels(ToolBar toolBar)
		{
			bool value=(bool)(toolBar.GetValue(ShowLabelsProperty));
			return value;
		}

        /// 
        /// Identifies whether the child control is a part of the label or not to provide a valid "measure distance"
        ///  for the toolbar tray, while resizing to avoid wrapping.
        /// 
        public static readonly DependencyProperty IsLabelProperty = DependencyProperty.RegisterAttached(StringTable.dqn(563309112), typeof(bool), typeof(LabelledToolBarTray), new PropertyMetadata(false));

        /// 
        /// Identifies whether the child control is a part of the label or not to provide a valid "measure distance"
        ///  for the toolbar tray, while resizing to avoid wrapping.
        /// 
        public static void SetIsLabel(UIElement element, bool value)
        {
            element.SetValue(IsLabelProperty, value);
        }

        /// 
        /// Identifies whether the child control is a part of the label or not to provide a valid "measure distance"
        ///  for the toolbar tray, while resizing to avoid wrapping.
        /// 
        public static bool GetIsLabel(UIElement element)
        {
            bool value=(bool)(element.GetValue(IsLabelProperty));
            return value;
        }
        /// 
        /// Indicates the importance of toolbar to avoid wrapping while resizing.
        /// The lowest importance, the first toolbar that is a candidate to switch off labeling.
        /// 
        public static readonly DependencyProperty ImportanceProperty = DependencyProperty.RegisterAttached(StringTable.dqn(563309110), typeof(int), typeof(LabelledToolBarTray), new PropertyMetadata(0));

        /// 
        /// Indicates the importance of toolbar to avoid wrapping while resizing.
        /// The smaller toolbar importance, the first toolbar that is a candidate to switch off labeling.
        /// 
        public static void SetImportance(ToolBar toolBar, int value)
        {
            toolBar.SetValue(ImportanceProperty, value);
        }

        /// 
        /// Indicates the importance of toolbar to avoid wrapping while resizing.
        /// The smaller toolbar importance, the first toolbar that is a candidate to switch off labeling.
        /// 
        public static int GetImportance(ToolBar toolBar)
        {
            int value=(int)(toolBar.GetValue(ImportanceProperty));
            return value;
        }

        /// 
        ///  Standard override which adds ShrinkLabels feature.
        /// 
        protected override Size MeasureOverride(Size constraint)
        {
            Func<Size, double> selector;
            if ((Orientation) == (Orientation.Vertical))
            {
                selector = v => v.Height;
            }
            else
            {
                selector = v => v.Width;
            }
            Func<Size, double> length=selector;
            double available=length(constraint);
            // With unbounded space along the tray's orientation everything fits, so labels are
            // left as they were.
            if ((!double.IsPositiveInfinity(available)))
            {
                // Every pass starts with all labels shown, so toolbars whose labels were hidden at
                // a narrower size get them back when more room becomes available.
                foreach (ToolBar toolBar in base.ToolBars)
                    LabelledToolBarTray.SetShowLabels(toolBar, true);
                double desired=MeasureToolBars(length);
                // Each pass hides the labels of one more toolbar. The loop stops once the toolbars
                // fit or no visible toolbar still shows labels, so it runs at most once per
                // toolbar.
                while (((desired) > (available)))
                {
                    if (!(HideLeastImportantLabels())) break;
                    desired = MeasureToolBars(length);
                }
            }
            return base.MeasureOverride(constraint);
        }

        ///  
        /// Estimates the distance to measure toolbars tray.  
        ///  
        private double MeasureToolBars(Func<Size, double> length)
        {
            // Toolbar lengths are summed as if all sat in one band. For example, three toolbars of
            // 120, 80 and 60 against 240 available give 260, so one set of labels is hidden.
            double total=0;
            for(int index=0, count=base.ToolBars.Count;index<count;index++) {
                ToolBar toolBar=base.ToolBars[index];
                // Measured with infinite space, so each toolbar reports its full length and does
                // not shrink its content to the constraint.
                toolBar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    total += length(toolBar.DesiredSize);
            }
            return total;
        }

        ///  
        /// Turn off labels in least "important" toolbar.  
        ///  
        private bool HideLeastImportantLabels()
        {
            // Hidden toolbars are skipped because hiding their labels would not reduce the length.
            // The lowest importance goes first, and the default is 0. Among equal importances,
            // ordering keeps the ToolBars order, so the earlier toolbar loses its labels first.
            ToolBar toolBar=(from h in(base.ToolBars)where ((h.IsVisible) == (true)) where ((LabelledToolBarTray.GetShowLabels(h)) == (true)) orderby LabelledToolBarTray.GetImportance(h) select h).FirstOrDefault();
            if ((null) != (toolBar))
                SetShowLabels(toolBar, false);
            // False means no candidate remains, which ends the measure loop.
            return (null) != (toolBar);
        }
    }
}
