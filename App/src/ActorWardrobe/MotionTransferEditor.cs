/*
 * Edits a bone-to-bone mapping held in the DataContext, where each row pairs a source bone with a
 * target bone, through a list named bonesList with a toggle button and a combo box per row.
 * Selecting a row copies its bone names into SelectedSourceBoneName and SelectedTargetBoneName. A
 * new SelectedTargetBoneName is coerced back to the current one unless CanChangeTargetBone is
 * true, which checking a row's toggle button makes it, or m_allowTargetBoneChange is set during a
 * sync. An accepted change writes the row's target bone, can mirror it onto the symmetric row,
 * raises ProfileChanged and then ends editing. While a combo box is open, its highlighted entry is
 * published as HighlightedTargetBoneName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using cytaRia;
using evveTix.CharacterAnimation;
using wpf_ControlHelper = zensaNix.ControlHelper;

namespace ActorWardrobe
{
    public sealed partial class MotionTransferEditor : UserControl
    {
        public MotionTransferEditor()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(
                delegate (object sender, RoutedEventArgs e)
                {
                    // Sizes the columns once, on Loaded, to 40% and 50% of the control's width
                    // (e.g. 500 wide gives 200 and 250); later resizes do not change them.
                    sourceBoneColumn.Width = ActualWidth * 0.4;
                    targetBoneColumn.Width = ActualWidth * 0.5;
                });

            IsVisibleChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
            {
                // Hiding the control cancels a pending target edit and clears the highlight;
                // setting CanChangeTargetBone to false also unchecks the remembered toggle button
                // through OnCanChangeTargetBoneChanged.
                if (!IsVisible)
                {
                    CanChangeTargetBone = false;
                    HighlightedTargetBoneName = null;
                }
            };
        }

        public static readonly DependencyProperty SelectedSourceBoneNameProperty = DependencyProperty.Register(
            "SelectedSourceBoneName", typeof(string), typeof(MotionTransferEditor), new PropertyMetadata(null, SelectedSourceBoneChanged));
        /// <summary>
        /// The coerce callback makes every write to this property pass through
        /// CoerceSelectedTargetBoneName before the changed callback can run.
        /// </summary>
        public static readonly DependencyProperty SelectedTargetBoneNameProperty = DependencyProperty.Register(
            "SelectedTargetBoneName", typeof(string), typeof(MotionTransferEditor), new PropertyMetadata(null, SelectedTargetBoneChanged, CoerceSelectedTargetBoneName));
        /// <summary>
        /// Read-only registration: only this control, which holds the key, can set these values.
        /// </summary>
        private static readonly DependencyPropertyKey CanChangeTargetBonePropertyKey = DependencyProperty.RegisterReadOnly(
            "CanChangeTargetBone", typeof(bool), typeof(MotionTransferEditor), new PropertyMetadata(false, CanChangeTargetBoneChanged));
        public static readonly DependencyProperty CanChangeTargetBoneProperty = CanChangeTargetBonePropertyKey.DependencyProperty;
        private static readonly DependencyPropertyKey HighlightedTargetBoneNamePropertyKey = DependencyProperty.RegisterReadOnly(
            "HighlightedTargetBoneName", typeof(string), typeof(MotionTransferEditor), new PropertyMetadata(null));
        public static readonly DependencyProperty HighlightedTargetBoneNameProperty = HighlightedTargetBoneNamePropertyKey.DependencyProperty;
        public static readonly DependencyProperty AutoAssignSymmetricBonesProperty = DependencyProperty.Register(
            "AutoAssignSymmetricBones", typeof(bool), typeof(MotionTransferEditor), new PropertyMetadata(true));

        private static void SelectedSourceBoneChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((MotionTransferEditor)o).OnSelectedSourceBoneChanged();
        }

        private static void SelectedTargetBoneChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((MotionTransferEditor)o).OnSelectedTargetBoneChanged();
        }

        private static object CoerceSelectedTargetBoneName(DependencyObject o, object value)
        {
            var thisObj = (MotionTransferEditor)o;
            return thisObj.CoerceSelectedTargetBoneName(value);
        }

        private static void CanChangeTargetBoneChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((MotionTransferEditor)o).OnCanChangeTargetBoneChanged();
        }

        /// <summary>
        /// Subscribes to ProfileChanged without a lock: if another thread swaps the delegate
        /// between the read and the CompareExchange, the loop rereads and retries.
        /// </summary>
        public void AddTargetBoneChanged(EventHandler handler)
        {
            EventHandler originalHandler;
            EventHandler result;

            do
            {
                originalHandler = this.ProfileChanged;
                EventHandler newHandler = (EventHandler)Delegate.Combine(originalHandler, handler);
                result = System.Threading.Interlocked.CompareExchange(ref this.ProfileChanged, newHandler, originalHandler);
            } while ((object)result != (object)originalHandler);
        }

        /// <summary>
        /// Same retry loop for removal; removing a handler that was never added leaves the list
        /// unchanged.
        /// </summary>
        public void RemoveTargetBoneChanged(EventHandler handler)
        {
            EventHandler originalHandler;
            EventHandler result;

            do
            {
                originalHandler = this.ProfileChanged;
                EventHandler newHandler = (EventHandler)Delegate.Remove(originalHandler, handler);
                result = System.Threading.Interlocked.CompareExchange(ref this.ProfileChanged, newHandler, originalHandler);
            } while ((object)result != (object)originalHandler);
        }

        public string SelectedSourceBoneName
        {
            get { return (string)GetValue(SelectedSourceBoneNameProperty); }
            set { SetValue(SelectedSourceBoneNameProperty, value); }
        }

        public string SelectedTargetBoneName
        {
            get { return (string)GetValue(SelectedTargetBoneNameProperty); }
            set { SetValue(SelectedTargetBoneNameProperty, value); }
        }

        public string HighlightedTargetBoneName
        {
            get { return (string)GetValue(HighlightedTargetBoneNameProperty); }
            private set { SetValue(HighlightedTargetBoneNamePropertyKey, value); }
        }

        public bool CanChangeTargetBone
        {
            get { return (bool)GetValue(CanChangeTargetBoneProperty); }
            private set { SetValue(CanChangeTargetBonePropertyKey, value); }
        }

        public bool AutoAssignSymmetricBones
        {
            get { return (bool)GetValue(AutoAssignSymmetricBonesProperty); }
            set { SetValue(AutoAssignSymmetricBonesProperty, value); }
        }

        /// <summary>
        /// The DataContext must be an EditableBoneMap, or the cast throws; it is enumerated as rows
        /// and also supplies the parallel TargetBoneNames and SymmetricTargetBoneNames lists.
        /// </summary>
        private EditableBoneMap BoneMap
        {
            get { return (EditableBoneMap)DataContext; }
        }

        private void OnSelectedSourceBoneChanged()
        {
            if (SelectedSourceBoneName != null &&
                bonesList.ItemsSource != null)
            {
                // Matches case-insensitively after trimming each row's SourceBone, but not the
                // selected name; no match clears the selection, and two matches make
                // SingleOrDefault throw.
                bonesList.SelectedItem = bonesList.ItemsSource.Cast<MotionTransferProfileItem>().SingleOrDefault(
                    delegate(MotionTransferProfileItem item)
                    {
                        return string.Compare(item.SourceBone.Trim(), SelectedSourceBoneName, StringComparison.InvariantCultureIgnoreCase) == 0;
                    });
                bonesList.ScrollIntoView(bonesList.SelectedItem);
            }
        }

        private void OnSelectedTargetBoneChanged()
        {
            if (SelectedTargetBoneName != null &&
                bonesList.SelectedItem != null)
            {
                var item = (MotionTransferProfileItem)bonesList.SelectedItem;
                // Stores the list's own spelling rather than the selected text, so selecting
                // "hips" stores "Hips" if that is the entry; duplicate matches throw.
                string targetBoneName = BoneMap.TargetBoneNames.SingleOrDefault(
                    delegate(string name)
                    {
                        return string.Compare(name.Trim(), SelectedTargetBoneName, StringComparison.InvariantCultureIgnoreCase) == 0;
                    });
                if (targetBoneName != null)
                {
                    item.TargetBone = targetBoneName;
                    if (this.AutoAssignSymmetricBones)
                    {
                        AssignSymmetricTargetBone();
                    }
                    // Raised only when a matching name was found and assigned.
                    DelegateHelper.RaiseEvent(this, this.ProfileChanged);
                }
            }
            // Always ends editing, so each change needs the toggle button checked again; this also
            // unchecks that button.
            this.CanChangeTargetBone = false;
        }

        private void AssignSymmetricTargetBone()
        {
            var selectedItem = (MotionTransferProfileItem)bonesList.SelectedItem;
            if (selectedItem != null)
            {
                if (!String.IsNullOrEmpty(selectedItem.SymmetricSourceBone))
                {
                    // Uses exact, case-sensitive equality, unlike the trimmed, case-insensitive
                    // matching used elsewhere.
                    var symmetricProfileItem = BoneMap.FirstOrDefault(item => item.SourceBone == selectedItem.SymmetricSourceBone);
                    if (symmetricProfileItem != null)
                    {
                        int index = 0;
                        // SymmetricTargetBoneNames is read at the same index as TargetBoneNames,
                        // and the first match wins. E.g. TargetBoneNames[3] = "LeftArm" with
                        // SymmetricTargetBoneNames[3] = "RightArm" gives the partner row
                        // "RightArm". An empty or null mirror name leaves the partner row alone.
                        for (int i = 0; i < BoneMap.TargetBoneNames.Count; i++)
                        {
                            if (BoneMap.TargetBoneNames[i] == selectedItem.TargetBone)
                            {
                                index = i;

                                string symmetricTargetBone = BoneMap.SymmetricTargetBoneNames[index];
                                if (string.IsNullOrEmpty(symmetricTargetBone) == false)
                                {
                                    symmetricProfileItem.TargetBone = symmetricTargetBone;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void TargetBoneButton_Checked(object sender, RoutedEventArgs e)
        {
            if (((ToggleButton)sender).IsChecked == true)
            {
                // Selects the row that owns the button and remembers the button so editing can
                // later uncheck it.
                bonesList.SelectedItem = ((ToggleButton)sender).DataContext;
                m_targetBoneButton = (ToggleButton)sender;
                this.CanChangeTargetBone = true;
            }
        }

        private void TargetBoneButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (((ToggleButton)sender).IsChecked == false)
            {
                // Only the remembered button ends editing, so unchecking any other toggle is
                // ignored.
                if (sender == m_targetBoneButton &&
                    this.CanChangeTargetBone)
                {
                    this.CanChangeTargetBone = false;
                }
            }
        }

        private void BonesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (MotionTransferProfileItem)bonesList.SelectedItem;
            // The flag lets the coercion accept this programmatic value while CanChangeTargetBone
            // is false. If the value differs from the old one, the changed callback runs and
            // writes the matched name back into the row, which can raise ProfileChanged.
            m_allowTargetBoneChange = true;
            SelectedTargetBoneName = item != null ? item.TargetBone.Trim() : null;
            m_allowTargetBoneChange = false;
        }

        private void TargetBoneComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var target = (ComboBox)sender;
            bonesList.SelectedItem = target.DataContext;

            // Item containers may not exist yet when the drop-down first opens; if they are not
            // generated, hooking waits for StatusChanged.
            if (target.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                for (int i = 0; i < target.Items.Count; i++)
                {
                    wpf_ControlHelper.AddPropertyValueChangedHandler(
                        target.ItemContainerGenerator.ContainerFromIndex(i),
                        ComboBoxItem.IsHighlightedProperty,
                        OnComboBoxItemIsHighlightedChanged);
                }
            }
            else
            {
                target.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            }
        }

        /// <summary>
        /// Stays subscribed until DropDownClosed removes it, so each later generation pass hooks
        /// the containers again.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            var itemContainerGenerator = (ItemContainerGenerator)sender;
            if (itemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                for (int i = 0; i < itemContainerGenerator.Items.Count; i++)
                {
                    wpf_ControlHelper.AddPropertyValueChangedHandler(
                        itemContainerGenerator.ContainerFromIndex(i),
                        ComboBoxItem.IsHighlightedProperty,
                        OnComboBoxItemIsHighlightedChanged);
                }
            }
        }

        private void OnComboBoxItemIsHighlightedChanged(object sender, EventArgs e)
        {
            var item = (ComboBoxItem)sender;
            var boneName = (string)item.DataContext;
            // Each combo item's DataContext is a bone name; it is published trimmed.
            this.HighlightedTargetBoneName = boneName.Trim();
        }

        private void TargetBoneComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var target = (ComboBox)sender;
            // Unsubscribes in case the containers were never generated while the drop-down was
            // open.
            target.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;

            if (target.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                for (int i = 0; i < target.Items.Count; i++)
                {
                    wpf_ControlHelper.RemovePropertyValueChangedHandler(
                        target.ItemContainerGenerator.ContainerFromIndex(i),
                        ComboBoxItem.IsHighlightedProperty,
                        OnComboBoxItemIsHighlightedChanged);
                }
            }
            // Clears the highlight so no stale preview remains after closing.
            this.HighlightedTargetBoneName = null;
        }

        private void BonesList_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            var item = (MotionTransferProfileItem)bonesList.SelectedItem;
            // No flag is set here, so unless CanChangeTargetBone is true, the coercion keeps the
            // previous target name.
            this.SelectedTargetBoneName = item != null ? item.TargetBone.Trim() : null;
            // Setting the source name re-runs OnSelectedSourceBoneChanged, which selects the row
            // whose trimmed source bone matches.
            this.SelectedSourceBoneName = item != null ? item.SourceBone.Trim() : null;
            this.CanChangeTargetBone = false;
        }

        private object CoerceSelectedTargetBoneName(object value)
        {
            // E.g. CanChangeTargetBone false, flag false, current "Hips", incoming "Head": "Hips"
            // comes back, the value stays the same and no changed callback fires.
            return this.CanChangeTargetBone || m_allowTargetBoneChange ?
                value :
                this.SelectedTargetBoneName;
        }

        private void OnCanChangeTargetBoneChanged()
        {
            if (!this.CanChangeTargetBone &&
                m_targetBoneButton != null)
            {
                // Unchecking raises TargetBoneButton_Unchecked, which finds CanChangeTargetBone
                // already false and does nothing more; the reference is cleared afterwards.
                m_targetBoneButton.IsChecked = false;
                m_targetBoneButton = null;
            }
        }

        /// <summary>
        /// Backing delegate for ProfileChanged, changed only through the CompareExchange loops
        /// above.
        /// </summary>
        private EventHandler ProfileChanged;
        private ToggleButton m_targetBoneButton;
        /// <summary>
        /// True only while BonesList_SelectionChanged sets SelectedTargetBoneName, so the coercion
        /// accepts that write.
        /// </summary>
        private bool m_allowTargetBoneChange;
    }
}
