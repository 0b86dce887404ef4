/*
 * Lets the user pick a motion-transfer profile entry and edit its bone mapping. The selected
 * entry's source and target bone names are exposed as dependency properties. Selecting an entry in
 * the profile list copies its bones into those properties. Changing a bone combo box inside the
 * list's template first invokes an optional callback, then re-reads the target bone from the
 * selected entry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using evveTix.CharacterAnimation;

namespace App.Timeline
{
    public sealed class MotionTransferView : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Registered as dependency properties so that XAML bindings can observe and set the
        /// selected bone names.
        /// </summary>
        public static readonly DependencyProperty SelectedSourceBoneNameProperty = DependencyProperty.Register(ResourceStrings4.GetString(478253739), typeof(string), typeof(MotionTransferView));
        public static readonly DependencyProperty SelectedTargetBoneNameProperty = DependencyProperty.Register(ResourceStrings4.GetString(478253708), typeof(string), typeof(MotionTransferView));

        /// <summary>
        /// Optional hook, invoked on each bone combo box change before the target bone name is
        /// refreshed.
        /// </summary>
        public Action SelectionChangedCallback;

        private ListView profileListView;

        private bool contentLoaded;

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

        private void OnBoneComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A local copy is taken, so the field is read once for both the null check and the
            // call.
            Action callback = SelectionChangedCallback;
            if (callback != null)
            {
                callback();
            }
            // The callback runs first, so any change it makes to the selected entry's target bone
            // is picked up here; with no MotionTransferProfileItem selected, the name becomes
            // null.
            MotionTransferProfileItem mt = profileListView.SelectedItem as MotionTransferProfileItem;
            SelectedTargetBoneName = ((mt != null) ? mt.TargetBone : null);
        }

        private void OnProfileListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected, or a selection that is not a MotionTransferProfileItem, both
            // bone names are cleared to null.
            MotionTransferProfileItem item = profileListView.SelectedItem as MotionTransferProfileItem;
            SelectedSourceBoneName = ((item != null) ? item.SourceBone : null);
            SelectedTargetBoneName = ((item != null) ? item.TargetBone : null);
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(478253665), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Only connection 2, the profile list, is wired here; every other id just marks the
            // content as loaded.
            switch (connectionId)
            {
                case 2:
                    profileListView = (ListView)target;
                    profileListView.SelectionChanged += OnProfileListViewSelectionChanged;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            // Connection 1 is a combo box created from a style or template, so each generated
            // instance is hooked to the same handler.
            if (connectionId == 1)
            {
                ((ComboBox)target).SelectionChanged += OnBoneComboBoxSelectionChanged;
            }
        }
    }
}
