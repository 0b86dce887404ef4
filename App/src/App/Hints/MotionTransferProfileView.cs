/*
 * Exposes the bone pair of the item selected in profileListView as two bindable dependency
 * properties. It also passes target-combo selection changes on to an optional callback, then
 * refreshes the target bone from the list's current item.
 */
namespace App.Hints {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using evveTix.CharacterAnimation;

    public sealed partial class MotionTransferProfileView : UserControl {
        public static readonly DependencyProperty SelectedSourceBoneNameProperty = DependencyProperty.Register("SelectedSourceBoneName", typeof(string), typeof(MotionTransferProfileView));
        public static readonly DependencyProperty SelectedTargetBoneNameProperty = DependencyProperty.Register("SelectedTargetBoneName", typeof(string), typeof(MotionTransferProfileView));
        /// <summary>
        /// A public field, not an event, so it holds a single delegate assigned by the host. It
        /// runs before SelectedTargetBoneName is refreshed.
        /// </summary>
        public Action ComboSelectionChanged;

        public string SelectedSourceBoneName {
            get { return (string)GetValue(SelectedSourceBoneNameProperty); }
            set { SetValue(SelectedSourceBoneNameProperty, value); }
        }

        public string SelectedTargetBoneName {
            get { return (string)GetValue(SelectedTargetBoneNameProperty); }
            set { SetValue(SelectedTargetBoneNameProperty, value); }
        }

        private void ProfileListView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            MotionTransferProfileItem selectedItem = this.profileListView.SelectedItem as MotionTransferProfileItem;
            // With no selection, or an item of another type, both properties are cleared to null.
            this.SelectedSourceBoneName = (selectedItem != null) ? selectedItem.SourceBone : null;
            this.SelectedTargetBoneName = (selectedItem != null) ? selectedItem.TargetBone : null;
        }

        private void TargetBoneCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Copied to a local so the null check and the call use the same delegate.
            Action comboSelectionChanged = this.ComboSelectionChanged;
            if (comboSelectionChanged != null) {
                comboSelectionChanged();
            }
            MotionTransferProfileItem selectedItem = this.profileListView.SelectedItem as MotionTransferProfileItem;
            // Only the target bone is read again; the source bone keeps its value.
            this.SelectedTargetBoneName = (selectedItem != null) ? selectedItem.TargetBone : null;
        }
    }
}
