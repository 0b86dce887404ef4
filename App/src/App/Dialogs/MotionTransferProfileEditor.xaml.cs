/*
 * Exposes the source and target bone names of the selected profile mapping row as dependency
 * properties, kept current by two selection events. While the markup loads, the component
 * connector stores the ListView and hooks its selection change, which derives both names from the
 * selected row. A ComboBox hooked through the style connector first raises ProfileChanged, then
 * derives only the target name again from the list's current row.
 */
using evveTix.CharacterAnimation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Dialogs
{
    public sealed class BoneMappingPanel : UserControl, IComponentConnector, IStyleConnector
    {
        public Action ProfileChanged;
        ListView list;
        /// <summary>
        /// Makes InitializeComponent load the markup at most once per instance.
        /// </summary>
        bool _contentLoaded;

        public static readonly DependencyProperty SelectedSourceBoneNameProperty =
            DependencyProperty.Register("SelectedSourceBoneName", typeof(string),
                typeof(BoneMappingPanel));

        public static readonly DependencyProperty SelectedTargetBoneNameProperty =
            DependencyProperty.Register("SelectedTargetBoneName", typeof(string),
                typeof(BoneMappingPanel));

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

        void Selector_OnSelectionChanged(Object sender, SelectionChangedEventArgs args)
        {
            // Copying the delegate to a local first means it cannot become null between the check
            // and the call.
            var handler = ProfileChanged;
            if (handler != null) handler();
            var selectedItem = list.SelectedItem as MotionTransferProfileItem;
            // A negative TargetBoneIndex, or no MotionTransferProfileItem selected, yields null.
            // For example, index 2 over TargetBones {"Hips","Spine","Chest"} gives "Chest".
            SelectedTargetBoneName = selectedItem == null || selectedItem.TargetBoneIndex < 0? null:
                selectedItem.TargetBones[selectedItem.TargetBoneIndex];
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.Get(-1649359732), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            // Id 1 is a ComboBox created from a style or template, so it is wired here rather than
            // stored in a field.
            switch (connectionId)
            {
                case 1:

                #line 51 "../../Modules/4-AnimationModule/1-Profile Mapping/0-Profiles/View/MotionTransferProfileEditor.xaml"
                ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.Selector_OnSelectionChanged);

                #line default
                #line hidden
                break;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Id 2 is the ListView. Any other id marks the content as loaded without storing an
            // element.
            if (connectionId == 2)
            {
                this.list = (System.Windows.Controls.ListView)target;

                #line 18 "../../Modules/4-AnimationModule/1-Profile Mapping/0-Profiles/View/MotionTransferProfileEditor.xaml"
                this.list.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(
                    delegate(object sender, SelectionChangedEventArgs e)
                    {
                        // Both names are cleared when nothing is selected, so bindings to them do
                        // not keep the previous row's bones.
                        var item = list.SelectedItem as MotionTransferProfileItem;
                        SelectedSourceBoneName = item == null? null: item.SourceBone;
                        SelectedTargetBoneName = item == null || item.TargetBoneIndex < 0? null:
                            item.TargetBones[item.TargetBoneIndex];
                    });

                #line default
                #line hidden
            }
            else
            {
                this._contentLoaded = true;
            }
        }
    }
}
