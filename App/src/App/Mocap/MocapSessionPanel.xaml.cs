using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using zensaNix;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;

using ixmeDex.MruList;

namespace App.Mocap
{
    public sealed class MocapSessionPanel : UserControl, IComponentConnector
    {
        private Style menuItemStyle;
        private ContextMenu targetCharacterMenu;
        private StackPanel displayModePanel;
        private RadioButton sideBySideRadioButton;
        private RadioButton overlayRadioButton;
        private CheckBox advancedMotionTransferCheckBox;
        private Button optionsButton;
        internal Button udpPortButton;
        private Expander targetCharacterExpander;
        private BoneMappingView boneMappingView;

        private readonly RecentList<TargetCharacterMruListEntry> recentTargetCharacters = new RecentList<TargetCharacterMruListEntry>("TargetCharacterMruList", 10);

        private bool _contentLoaded;

        public MocapSessionPanel()
        {
            InitializeComponent();

            SubscribeBoneMappingEvents();

            Loaded += (sender, args) =>
            {
                MocapViewModel viewModel = new MocapViewModel(GetContext());
                viewModel.SetCustomPortHandler((handlerSender, handlerArgs) =>
                {
                    var portViewModel = (MocapViewModel)udpPortButton.DataContext;

                    var settings = new UdpSettings
                    {
                        UdpPort = portViewModel.UdpPort,
                    };

                    if (new UdpSettingsDialog
                        {
                            Owner = Window.GetWindow(this),
                            DataContext = settings,
                        }.ShowDialog() == true)
                    {
                        portViewModel.UdpPort = settings.UdpPort;
                    }
                });

                udpPortButton.DataContext = viewModel;

                if (!ControlHelper.IsInDesignMode(this))
                {
                    GetContext().PropertyChanged += OnContextPropertyChanged;
                    GetContext().Scene.PropertyChanged += OnScenePropertyChanged;

                    UpdateTargetCharacterControls();
                }
            };

            Unloaded += (sender, args) =>
            {
                if (!ControlHelper.IsInDesignMode(this))
                {
                    GetContext().PropertyChanged -= OnContextPropertyChanged;
                    GetContext().Scene.PropertyChanged -= OnScenePropertyChanged;
                }
            };
        }

        private void SubscribeBoneMappingEvents()
        {
            ControlHelper.AddPropertyValueChangedHandler(boneMappingView, BoneMappingView.SelectedSourceBoneNameProperty, OnSelectedSourceBoneChanged);
            ControlHelper.AddPropertyValueChangedHandler(boneMappingView, BoneMappingView.HighlightedTargetBoneNameProperty, OnHighlightedTargetBoneChanged);
            ControlHelper.AddPropertyValueChangedHandler(boneMappingView, BoneMappingView.SelectedTargetBoneNameProperty, OnSelectedTargetBoneChanged);
        }

        public Style MenuItemStyle
        {
            get => menuItemStyle;
            set => menuItemStyle = value;
        }

        private MocapContext GetContext()
        {
            return (MocapContext)DataContext;
        }
        
        private Window GetOwnerWindow()
        {
            return Window.GetWindow(this);
        }

        private void OnTargetCharacterReloaded(object sender, EventArgs e)
        {
            if (GetContext().Project != null)
            {
                GetContext().ReloadTargetCharacter();
                AddCurrentTargetToRecentList();
            }
        }

        private void OnSelectedSourceBoneChanged(object sender, EventArgs e)
        {
            string boneName = boneMappingView.SelectedSourceBoneName;

            Character3D character = GetContext().Scene.Character3D;

            SelectSourceBone(character, boneName);
        }

        private void OnHighlightedTargetBoneChanged(object sender, EventArgs e)
        {
            BoneNode bone = null;

            string boneName = boneMappingView.HighlightedTargetBoneName;

            if (boneName != null)
            {
                if (GetContext().Scene.TargetCharacter3D != null)
                {
                    bone = GetContext().Scene.TargetCharacter3D[boneName];
                }
            }

            GetContext().Scene.highlightTargetBone(bone, false);
        }

        private void OnSelectedTargetBoneChanged(object sender, EventArgs e)
        {
            if (boneMappingView.CanChangeTargetBone)
            {
                MainWindow mainWindow = Window.GetWindow(this) as MainWindow;

                mainWindow?.CheckTargetBone();
            }
        }

        private void SelectSourceBone(Character3D character, string boneName)
        {
            if (!IsVisible)
            {
                return;
            }

            if (character != null)
            {
                if (boneName != null)
                {
                    var bone = character[boneName];

                    GetContext().Scene.SelectedBone = bone;
                }
                else
                {
                    GetContext().Scene.SelectedBone = null;
                }
            }
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TPose":
                case "Angles":
                    UpdateDisplayModeChecks();
                    break;

                case "Character3D":
                    AddCurrentTargetToRecentList();
                    break;
            }
        }

        private void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedBone":
                {
                    var bone = GetContext().Scene.SelectedBone;

                    if (bone != null && bone.Character == GetContext().Scene.Character3D)
                    {
                        boneMappingView.SelectedSourceBoneName = bone.Name;
                    }
                }
                break;

                case "SelectedImportedBone":
                {
                    var bone = GetContext().Scene.SelectedImportedBone;

                    if (bone != null && boneMappingView.CanChangeTargetBone)
                    {
                        boneMappingView.SelectedTargetBoneName = GetContext().Scene.SelectedImportedBone.Name;
                    }
                }
                break;

                case "TargetCharacter3D":
                    UpdateTargetCharacterControls();
                    break;
            }
        }

        private void SaveAnimationClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            using (FileSaveDialog dialog = FileSaveDialog.Create<FileType>(FileTypeRegistry.AnimationFiles, "OpenProjectDialogExt"))
            {
                var name = GetContext().TargetCharacterDescriptor?.Name;

                if (name != null)
                {
                    name = Path.GetFileNameWithoutExtension(name);
                }
                else
                {
                    name = "(empty)";
                }

                dialog.SetFileName(FileTypeRegistry.AnimationFileType.SetExtension(name));

                result = dialog.ShowDialog(GetOwnerWindow());
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                try
                {
                    GetContext().SaveAnimation(fileName);
                    AddCurrentTargetToRecentList();
                }
                catch (Exception ex)
                {
                    string message = string.Format("File = '{0}'\nError = '{1}'", fileName, ex.UnwrapOne().Message);

                    DialogService.ShowError(GetOwnerWindow(), "Character XML File", message);
                }
            }
        }

        private void OpenAnimationClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            using (FileOpenDialog dialog = FileOpenDialog.Create<FileType>(FileTypeRegistry.AnimationFiles, "SaveProjectDialogNoExt"))
            {
                result = dialog.ShowDialog(GetOwnerWindow());
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                OpenAnimationFile(fileName);
            }
        }

        private void ResetMotionProfileClick(object sender, RoutedEventArgs e)
        {
            GetContext().ResetMotionProfile();
        }

        private void AdjustMotionProfileClick(object sender, RoutedEventArgs e)
        {
            GetContext().AdjustMotionProfile();
        }

        public void OpenAnimationFile(string filePath)
        {
            if (SelectOwningTab() == false)
            {
                return;
            }

            try
            {
                GetContext().OpenAnimation(filePath);
            }
            catch (Exception exc)
            {
                string message = string.Format("Error opening file = '{0}'\nError = '{1}'", filePath, exc.UnwrapOne().Message);

                DialogService.ShowError(GetOwnerWindow(), "Error", message);

                return;
            }

            AddCurrentTargetToRecentList();
        }

        private void OnDisplayModeChecked(object sender, RoutedEventArgs e)
        {
            if (GetContext() != null && sideBySideRadioButton.IsEnabled)
            {
                var isChecked = sideBySideRadioButton.IsChecked;

                if (isChecked != null)
                {
                    GetContext().SideBySideEnabled = isChecked.Value;
                }
            }
        }

        private void OnAdvancedMotionTransferChanged(object sender, RoutedEventArgs e)
        {
            if (GetContext() != null && advancedMotionTransferCheckBox.IsEnabled)
            {
                var isChecked = advancedMotionTransferCheckBox.IsChecked;

                if (isChecked != null)
                {
                    GetContext().AdvancedMotionTransferEnabled = isChecked.Value;
                }
            }
        }

        private void FillTargetCharacterMenu(ItemCollection items) // Create dynamic options
        {
            items.Clear();

            var command = new DelegateCommand(SwitchTargetCharacter, null);

            items.Add(new MenuItem { Header = "None", Command = command, CommandParameter = CharacterTemplate.Null });
            items.Add(new MenuItem { Header = "__pn2d3ccd86f876cde651e7een1_t", Style = MenuItemStyle });

            foreach (var template in CharacterTemplate.BuiltIn)
            {
                items.Add(new MenuItem { Header = template.Name, Command = command, CommandParameter = template });
            }

            var insertIndex = items.Count;
            var addedCount = recentTargetCharacters.AddMenuItems(items, OpenRecentTargetCharacter, int.MaxValue);

            if (addedCount > 0)
            {
                items.Insert(insertIndex, new MenuItem { Header = "__pn2d3ccd86f876cde651e7een1_Mru", Style = MenuItemStyle });
            }

            var deleteItem = new MenuItem { Header = "__pn2d3ccd86f876cde651e7een1_del", Command = MainWindow.DeleteTargetCharacterCommand };

            items.Add(new Separator());
            items.Add(deleteItem);
        }

        private void SwitchTargetCharacter(object parameter)
        {
            CharacterTemplate template = (CharacterTemplate)parameter;

            GetContext().switchTargetCharacter(template);
        }

        public void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            ItemsControl menu = (ItemsControl)sender;

            FillTargetCharacterMenu(menu.Items);
        }

        private void OpenRecentTargetCharacter(TargetCharacterMruListEntry entry)
        {
            if (entry.FileExists)
            {
                LoadAnimation(entry.FilePath, entry.MotionProfileData);

                return;
            }

            DialogService.ShowError(GetOwnerWindow(), "Target Character MRU", string.Format("__pndf43532d878b4b3a140627f0", entry.FilePath));

            recentTargetCharacters.Remove(entry.FilePath);
        }

        public void OpenMotionProfileClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            using (FileOpenDialog dialog = FileOpenDialog.Create<FileType>(ProfileFileTypeRegistry.ProfileFiles, "OpenAnimationDialogExt"))
            {
                result = dialog.ShowDialog(GetOwnerWindow());
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                var entry = recentTargetCharacters.TryGetItem(fileName);

                LoadAnimation(fileName, entry?.MotionProfileData);
            }
        }

        public void LoadAnimation(string filePath, string profileText)
        {
            if (SelectOwningTab() == false)
            {
                return;
            }

            var project = GetContext().Project;

            if (project != null && project.ProjectDescriptor?.IsLiveSession == false)
            {
                GetContext().CloseProject();
            }

            try
            {
                var template = CharacterTemplate.Load(filePath);

                GetContext().switchTargetCharacter(template);

                if (IsProfileOutdated(filePath, profileText))
                {
                    profileText = null;
                }

                bool adjustProfile = string.IsNullOrEmpty(profileText);

                if (string.IsNullOrEmpty(profileText))
                {
                    profileText = ChooseMotionProfile(out adjustProfile);
                }

                if (!string.IsNullOrEmpty(profileText))
                {
                    using (StringReader reader = new StringReader(profileText))
                    {
                        GetContext().OpenAnimation(reader);
                    }
                }

                if (adjustProfile)
                {
                    GetContext().AdjustMotionProfile();
                }

                if (!GetContext().SupressAutoPlay)
                {
                    GetContext().StartPlayback(false);
                }
            }
            catch (Exception exc)
            {
                recentTargetCharacters.Remove(filePath);

                string message = string.Format("Error opening file = '{0}'\nError = '{1}'", filePath, exc.UnwrapOne().Message);

                DialogService.ShowError(GetOwnerWindow(), "Error", message);

                return;
            }

            AddCurrentTargetToRecentList();
        }

        private bool IsProfileOutdated(string filePath, string profileText)
        {
            if (!string.IsNullOrEmpty(profileText) && filePath.EndsWith(".bvh", StringComparison.CurrentCultureIgnoreCase))
            {
                var version = MotionProfile.ReadVersion(new StringReader(profileText));
                var currentProfile = GetContext().GetMotionProfile(GetContext().SelectedCharacterIndex);

                if (version < currentProfile.Version)
                {
                    return true;
                }
            }

            return false;
        }

        private string ChooseMotionProfile(out bool isTemplateProfile)
        {
            var configs = new List<(string fileText, DialogService.ChoiceItem item, bool isTemplate)>();

            var currentProfile = GetContext().GetMotionProfile(GetContext().SelectedCharacterIndex);
            var tag = currentProfile.GetType().GetCustomAttribute<DescriptionAttribute>()?.Description;

            if (tag == null)
            {
                tag = currentProfile.IsSdkProfile() ? "SDK" : null;
            }

            var currentText = currentProfile.ToText();
            var currentItem = new DialogService.ChoiceItem();
            currentItem.SetIsCurrent(true);
            currentItem.SetName(tag != null ? "targetProfileTag = [" + tag + "]" : "embedded");
            currentItem.SetDescription("Current");

            configs.Add((currentText, currentItem, true));

            foreach (CharacterTemplate template in CharacterTemplate.BuiltIn)
            {
                var templateProfile = template.GetMotionProfile(GetContext().Character3D);

                if (!templateProfile.IsCompatibleWith(currentProfile.BoneNames))
                {
                    continue;
                }

                var templateText = templateProfile.ToText();

                if (!ContainsEquivalentProfile(configs.Select(config => config.fileText), templateText))
                {
                    var templateItem = new DialogService.ChoiceItem();
                    templateItem.SetName(template.Name);
                    templateItem.SetDescription("Template");

                    configs.Add((templateText, templateItem, true));
                }
            }

            foreach (TargetCharacterMruListEntry entry in recentTargetCharacters.GetItems())
            {
                if (string.IsNullOrEmpty(entry.MotionProfileData))
                {
                    continue;
                }

                var boneMap = MotionProfile.ReadBoneMap(new StringReader(entry.MotionProfileData));

                if (boneMap.Count > 0 && MotionProfile.AreBonesCompatible(currentProfile.BoneNames, boneMap))
                {
                    if (!ContainsEquivalentProfile(configs.Select(config => config.fileText), entry.MotionProfileData))
                    {
                        var entryItem = new DialogService.ChoiceItem();
                        entryItem.SetName(Path.GetFileName(entry.FilePath));
                        entryItem.SetDescription("MruEntry");

                        configs.Add((entry.MotionProfileData, entryItem, false));
                    }
                }
            }

            (string fileText, DialogService.ChoiceItem item, bool isTemplate) profileInfo;

            if (configs.Count == 1)
            {
                profileInfo = configs.Single();
            }
            else if (currentProfile.IsSdkProfile() && configs.Count == 2)
            {
                profileInfo = configs[1];
            }
            else
            {
                var dialog = new DialogService.ChoiceDialog();
                dialog.SetOwner(GetOwnerWindow());
                dialog.SetTitle("Import Profile from Animation ...");
                dialog.SetHeading("Import Profile from Animation ...");
                dialog.SetMessage("Select the motion profile to use");

                foreach (var config in configs)
                {
                    dialog.GetItems().Add(config.item);
                }

                int? selectedIndex = DialogService.ShowChoice(dialog);

                profileInfo = selectedIndex != null ? configs[selectedIndex.Value] : configs[0];
            }

            isTemplateProfile = profileInfo.isTemplate;

            if (!profileInfo.item.IsCurrent())
            {
                return profileInfo.fileText;
            }

            return null;
        }

        private static bool ContainsEquivalentProfile(IEnumerable<string> list, string profileText)
        {
            return list.Any(candidate =>
            {
                using (var profileReader = new StringReader(profileText))
                using (var candidateReader = new StringReader(candidate))
                {
                    return MotionProfile.AreEquivalent(profileReader, candidateReader);
                }
            });
        }

        private void AddCurrentTargetToRecentList()
        {
            var template = GetContext().TargetCharacterDescriptor;

            if (template == null || !template.IsFromFile())
            {
                return;
            }

            if (!string.IsNullOrEmpty(GetContext().OpenedAnimationFilePathName) && template.GetFilePath() == GetContext().OpenedAnimationFilePathName)
            {
                return;
            }

            var writer = new StringWriter();
            bool written = GetContext().WriteMotionProfile(writer);
            var entry = new TargetCharacterMruListEntry
            {
                FilePath = template.GetFilePath(),
                MotionProfileData = written ? writer.ToString() : null,
            };

            recentTargetCharacters.AddItem(entry);
        }

        private void UpdateTargetCharacterControls()
        {
            var hasTarget = GetContext().Scene.TargetCharacter3D != null;

            displayModePanel.IsEnabled = hasTarget;
            advancedMotionTransferCheckBox.IsEnabled = hasTarget;
            targetCharacterExpander.IsExpanded = hasTarget;

            UpdateDisplayModeChecks();
        }

        private void UpdateDisplayModeChecks()
        {
            if (GetContext().Scene.TargetCharacter3D != null)
            {
                sideBySideRadioButton.IsChecked = GetContext().SideBySideEnabled;
                overlayRadioButton.IsChecked = !GetContext().SideBySideEnabled;
                advancedMotionTransferCheckBox.IsChecked = GetContext().AdvancedMotionTransferEnabled;

                return;
            }

            sideBySideRadioButton.IsChecked = false;
            overlayRadioButton.IsChecked = false;
            advancedMotionTransferCheckBox.IsChecked = false;
        }

        public void ExportClip(TimelineClip clip)
        {
            if (GetContext() == null || GetContext().ProjectDescriptor.CanExport() == false)
            {
                Console.Beep();
                return;
            }

            var dialog = CreateExportDialog(clip);

            try
            {
                if (!GetContext().ExportAnimation(clip, () =>
                    {
                        if (dialog.ShowDialog(GetOwnerWindow()) != true) return null;

                        return dialog.GetFileName();
                    }, ConfirmExportSettings, false))
                {
                    return;
                }
            }
            catch (Exception exc)
            {
                string message = string.Format("Error creating file = '{0}'\nError = '{1}'", dialog.GetFileName(), exc.UnwrapOne().Message);

                DialogService.ShowError(GetOwnerWindow(), "Error", message);
                return;
            }

            AddCurrentTargetToRecentList();

            ShowExportedFileActions(dialog.GetFileName());
        }

        private FileSaveDialog CreateExportDialog(TimelineClip clip)
        {
            string filter = string.Empty;
            var extension = GetContext().GetExportExtension();
            var dialog = new FileSaveDialog
            {
                Title = "Export Animation ...",
            };

            dialog.SetFilter(filter);
            dialog.SetDefaultExtension(extension);
            dialog.SetFileName(GetContext().GetClipFileName(clip) + "." + extension);

            string[] filterParts = filter.Split(new[] { '|', });

            for (int index = 0; index * 2 + 1 < filterParts.Length; ++index)
            {
                if (filterParts[index * 2 + 1].EndsWith("." + extension, StringComparison.InvariantCultureIgnoreCase))
                {
                    dialog.SetFilterIndex(index + 1);

                    break;
                }
            }

            return dialog;
        }

        private bool ConfirmExportSettings(ExportRequest request, bool multipleClips)
        {
            UIElement optionsPanel = request?.CreateOptionsPanel();
            var projectFramesPerSecond = (float)GetContext().Project.FrameRate;
            var exportFramesPerSecond = GetContext().Project.GetExportSettings().ExportFramesPerSecond;

            if (exportFramesPerSecond <= 0)
            {
                exportFramesPerSecond = projectFramesPerSecond;
            }

            var dialog = new ExportSettingsDialog
            {
                RecenterCoordinates = GetContext().Project.GetExportSettings().RecenterOnExportEnabled,
                TPoseInFirstFrame = GetContext().Project.GetExportSettings().ExportTPoseEnabled,
                ExportCameras = GetContext().Project.GetExportSettings().ExportCamerasEnabled,
            };

            dialog.SetMultipleClips(multipleClips);
            dialog.ExportFramesPerSecond = exportFramesPerSecond;
            dialog.SetProjectFramesPerSecond(projectFramesPerSecond);
            dialog.SetOptionsPanel(optionsPanel);
            dialog.Owner = GetOwnerWindow();

            if (dialog.ShowDialog() == true)
            {
                GetContext().Project.GetExportSettings().RecenterOnExportEnabled = dialog.RecenterCoordinates;
                GetContext().Project.GetExportSettings().ExportTPoseEnabled = dialog.TPoseInFirstFrame;
                GetContext().Project.GetExportSettings().ExportCamerasEnabled = dialog.ExportCameras;
                GetContext().Project.GetExportSettings().ExportFramesPerSecond = dialog.ExportFramesPerSecond;

                request?.ApplyOptions(optionsPanel);

                return true;
            }

            return false;
        }

        private void ShowExportedFileActions(string filePath)
        {
            string extension = System.IO.Path.GetExtension(filePath);

            bool hasOpenCommand = RegistryHelper.GetExtensionOpenCommand(extension) != null;

            var dialog = new DialogService.ChoiceDialog();
            dialog.SetTitle("__pn206baf898f085acb75678f53");
            dialog.SetHeading("Action");
            dialog.SetMessage(string.Format("Files with this extension are generated by '$Vendor/$Product'. What to do with '{0}'?", filePath));

            var items = dialog.GetItems();
            DialogService.ChoiceItem openItem;

            if (!hasOpenCommand)
            {
                openItem = new DialogService.ChoiceItem();
                openItem.SetName("__pn206baf898f085acb75678f53");
                openItem.SetDescription(string.Format("No application is registered for '{0}' extension", extension));
                openItem.IsEnabled = false;
            }
            else
            {
                openItem = new DialogService.ChoiceItem("__pn206baf898f085acb75678f53", "Open in the default app");
            }

            items.Add(openItem);
            dialog.GetItems().Add(new DialogService.ChoiceItem("__pn206baf898f085acb75678f53", "Open in File Explorer"));
            dialog.GetItems().Add(new DialogService.ChoiceItem("__pn206baf898f085acb75678f53", "Copy full path to clipboard"));
            dialog.GetItems().Add(DialogService.ChoiceItem.CreateCancelItem("__pn206baf898f085acb75678f53", "__pn2d7ab493f299b0ed3d6da2d1"));

            var selectedIndex = DialogService.ShowChoice(dialog);

            switch (selectedIndex)
            {
                case 0:
                    FileUtils.OpenByOS(filePath);
                    return;

                case 1:
                    FileUtils.OpenContainingFolder(filePath);
                    return;

                case 2:
                    ClipboardHelper.TrySetText(filePath);
                    return;
            }
        }

        private bool SelectOwningTab()
        {
            DependencyObject current = this;

            TabItem tabItem = null;

            while (tabItem == null && current != null)
            {
                tabItem = current as TabItem;

                current = LogicalTreeHelper.GetParent(current);
            }

            if (tabItem == null || tabItem.Visibility != Visibility.Visible)
            {
                Console.Beep();

                return false;
            }

            tabItem.IsSelected = true;

            return true;
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }

            this._contentLoaded = true;

            Uri resourceLocator = new Uri("Animation/TimelineWindow/AnimationToolBar.xaml", UriKind.Relative);

            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateXamlDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    targetCharacterMenu = (ContextMenu)target;

                    targetCharacterMenu.Opened += OnMenuOpened;
                    break;

                case 2:
                    displayModePanel = (StackPanel)target;
                    break;

                case 3:
                    sideBySideRadioButton = (RadioButton)target;

                    sideBySideRadioButton.Checked += OnDisplayModeChecked;
                    break;

                case 4:
                    overlayRadioButton = (RadioButton)target;

                    overlayRadioButton.Checked += OnDisplayModeChecked;
                    break;

                case 5:
                    advancedMotionTransferCheckBox = (CheckBox)target;

                    advancedMotionTransferCheckBox.Checked += OnAdvancedMotionTransferChanged;
                    advancedMotionTransferCheckBox.Unchecked += OnAdvancedMotionTransferChanged;
                    break;

                case 6:
                    optionsButton = (Button)target;
                    break;

                case 7:
                    udpPortButton = (Button)target;
                    break;

                case 8:
                    targetCharacterExpander = (Expander)target;
                    break;

                case 9:
                    ((Button)target).Click += SaveAnimationClick;
                    break;

                case 10:
                    ((Button)target).Click += OpenAnimationClick;
                    break;

                case 11:
                    ((Button)target).Click += ResetMotionProfileClick;
                    break;

                case 12:
                    ((Button)target).Click += AdjustMotionProfileClick;
                    break;

                case 13:
                    boneMappingView = (BoneMappingView)target;

                    boneMappingView.AddReloadedHandler(OnTargetCharacterReloaded);
                    break;

                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
