/*
 * Turns the selected row of a motion-transfer list into two bindable dependency properties, the
 * source bone name and the chosen target bone name. When the source-bone combo changes, the host's
 * SelectionChanged callback runs first and the target name is recomputed afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xna.Framework;
using evveTix.CharacterAnimation;

namespace InkColorPicker
{
    /// <summary>
    /// Interaction logic for MotionTransferControl.xaml
    /// </summary>
    public sealed partial class MotionTransferControl : UserControl
    {
        /// <summary>
        /// A plain delegate field set by the host, not an event; it is null-checked before each
        /// call.
        /// </summary>
        public Action SelectionChanged;

        #region various dependency properties

        public static readonly DependencyProperty SelectedSourceBoneNameProperty = DependencyProperty.Register("SelectedSourceBoneName", typeof(string), typeof(MotionTransferControl));
        public string SelectedSourceBoneName
        {
            get
            {
                return (string)GetValue(SelectedSourceBoneNameProperty);
            }
            set
            {
                SetValue(SelectedSourceBoneNameProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedTargetBoneNameProperty = DependencyProperty.Register("SelectedTargetBoneName", typeof(string), typeof(MotionTransferControl));
        public string SelectedTargetBoneName
        {
            get
            {
                return (string)GetValue(SelectedTargetBoneNameProperty);
            }
            set
            {
                SetValue(SelectedTargetBoneNameProperty, value);
            }
        }

        #endregion
        
        public MotionTransferControl()
        {
            this.InitializeComponent();
        }

        private void OnMotionTransferListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MotionTransferProfileItem item = motionTransferList.SelectedItem as MotionTransferProfileItem;

            SelectedSourceBoneName = (item != null) ? item.SourceBone : null;

            // A negative TargetBoneIndex means no target is chosen, so the target name is cleared
            // rather than indexing TargetBones.
            if (item != null && item.TargetBoneIndex >= 0)
            {
                SelectedTargetBoneName = item.TargetBones[item.TargetBoneIndex];
            }
            else
            {
                SelectedTargetBoneName = null;
            }
        }

        private void OnSourceBoneComboChanged(object sender, SelectionChangedEventArgs e)
        {
            // Notify others
            if (SelectionChanged != null)
            {
                // Runs before SelectedTargetBoneName is updated below, so the callback still sees
                // the previous target name.
                SelectionChanged();
            }

            MotionTransferProfileItem sourceBone = motionTransferList.SelectedItem as MotionTransferProfileItem;

            if (sourceBone != null && sourceBone.TargetBoneIndex >= 0)
            {
                SelectedTargetBoneName = sourceBone.TargetBones[sourceBone.TargetBoneIndex];
            }
            else
            {
                SelectedTargetBoneName = null;
            }
        }
    }
}
