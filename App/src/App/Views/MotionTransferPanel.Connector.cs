using System;
using System.IO;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using cytaRia;

namespace App.Views
{
    public sealed partial class MotionTransferPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private bool contentLoaded;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
                return;
            contentLoaded = true;
            var uri = new Uri(ResourceStrings4.GetString(-194592594), UriKind.Relative);
            Application.LoadComponent(this, uri);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateDelegate(System.Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    targetMenu = ((System.Windows.Controls.ContextMenu)(target));
                    targetMenu.Opened += OnMenuOpened;
                    return;

                case 2:
                    viewModePanel = ((System.Windows.Controls.StackPanel)(target));
                    return;

                case 3:
                    sideBySideRadio = ((System.Windows.Controls.RadioButton)(target));
                    sideBySideRadio.Checked += OnSideBySideChecked;
                    return;

                case 4:
                    overlayRadio = ((System.Windows.Controls.RadioButton)(target));
                    overlayRadio.Checked += OnSideBySideChecked;
                    return;

                case 5:
                    this.advancedTransferCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    advancedTransferCheckBox.Checked += OnAdvancedTransferChanged;
                    advancedTransferCheckBox.Unchecked += OnAdvancedTransferChanged;
                    return;

                case 6:
                    profileButton = ((System.Windows.Controls.Button)(target));
                    return;

                case 7:
                    streamingButton = ((System.Windows.Controls.Button)(target));
                    return;

                case 8:
                    optionsExpander = ((System.Windows.Controls.Expander)(target));
                    return;

                case 9:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler((sender, e) =>
                    {
                        string path;
                        bool? result;
                        using (var dialog = FileSaveDialogWrapper.Create(FileTypeRegistry.FileTypeGroup,
                            ResourceStrings4.GetString(-194591733)))
                        {
                            var name = GetSession().TargetCharacterDescriptor?.Name;
                            name = name != null
                                ? Path.GetFileNameWithoutExtension(name)
                                : ResourceStrings4.GetString(-194591681);
                            dialog.SetInitialDirectory(FileTypeRegistry.PrimaryFileType.SetExtension(name));
                            result = dialog.ShowDialog(GetOwnerWindow());
                            path = dialog.GetFileName();
                        }

                        if (result.GetValueOrDefault())
                        {
                            try
                            {
                                GetSession().SaveTransferProfile(path);
                                AddToRecentList();
                            }
                            catch (Exception exception)
                            {
                                var message = string.Format(ResourceStrings4.GetString(-194591678), path, exception.UnwrapOne().Message);
                                global::MessageDialog.ShowError(GetOwnerWindow(), ResourceStrings4.GetString(-194552319), message);
                            }
                        }
                    });
                    return;

                case 10:
                    ((System.Windows.Controls.Button)(target)).Click += OnLoadMotionFileClick;
                    return;

                case 11:
                    ((System.Windows.Controls.Button)(target)).Click += OnClearProfileClick;
                    return;

                case 12:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler((sender, e) => { GetSession().TryCompleteTransfer(); });
                    return;

                case 13:
                    boneMappingEditor = ((BoneMappingEditor)(target));
                    boneMappingEditor.MappingChanged += OnFinishMotionTransfer;
                    return;
            }

            this.contentLoaded = true;
        }
    }
}
