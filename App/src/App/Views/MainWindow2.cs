using cytaRia;

namespace App.Views {
    sealed partial class MainWindow2 : ExportWindow, System.Windows.Markup.IComponentConnector {
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent() {
            if (this.initialized) {
                return;
            }
            this.initialized = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/App;component/src/app/views/mainwindow2.xaml", System.UriKind.Relative));
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int a, object c) {
            switch (a)
            {
                case 1:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.BrowseRecording);
                    return;
                
                case 2:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.BrowseProject);
                    return;
                
                case 3:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.SaveProject);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanSaveProject);
                    return;
                
                case 4:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.StopSession);
                    return;
                
                case 5:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OpenVideoFile);
                    return;
                
                case 6:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.ShowProjectDialog);
                    return;
                
                case 7:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.ResetProject);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanUseFrames);
                    return;
                
                case 8:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.ForwardEditCommand);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanRunWhenDescriptorValid);
                    return;
                
                case 9:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OpenProjectWithDialog);
                    return;
                
                case 10:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnClipCommandExecuted);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanRunOutsideLiveSession);
                    return;
                
                case 11:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnExportClipExecuted);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.OnExportClipCanExecute);
                    return;
                
                case 12:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.ExportVideoWithoutAudio);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.OnExportClipCanExecute);
                    return;
                
                case 13:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnCopyCurrentPose);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanRunWhenDescriptorValid);
                    return;
                
                case 14:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnCopyPoseWithoutCamera);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanUseCharacter);
                    return;
                
                case 15:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnCopyPoseWithCamera);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanUseCharacter);
                    return;
                
                case 16:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnCopyCameraPose);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanUseCharacter);
                    return;
                
                case 17:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnPastePose);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanUseTargetModel);
                    return;
                
                case 18:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnPastePoseReplace);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanUseTargetModel);
                    return;
                
                case 19:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.SavePoseAs);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanUseTargetModel);
                    return;
                
                case 20:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnOpenFileClick);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanRunWhenDescriptorValid);
                    return;
                
                case 21:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnUndoExecuted);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanRunWhenDescriptorValid);
                    return;
                
                case 22:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnRedoExecuted);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanRunWhenDescriptorValid);
                    return;
                
                case 23:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnResetViewClick);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanRunWhenDescriptorValid);
                    return;
                
                case 24:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnUndoClick);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanUndo);
                    return;
                
                case 25:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnRedoClick);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanRedo);
                    return;
                
                case 26:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnHelpAboutClick);
                    return;
                
                case 27:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.FocusNameBox);
                    return;
                
                case 28:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.StartPlayback);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteVideoCommand);
                    return;
                
                case 29:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.EnableFirstOption);
                    return;
                
                case 30:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.EnableSecondOption);
                    return;
                
                case 31:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.ProcessProject);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteVideoCommand);
                    return;
                
                case 32:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.DisableFirstOption);
                    return;
                
                case 33:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.DisableSecondOption);
                    return;
                
                case 34:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Reprocess);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteVideoCommand);
                    return;
                
                case 35:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RunActionWithErrorBox);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteIdleCommand);
                    return;
                
                case 36:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RunSecondActionWithErrorBox);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteIdleCommand);
                    return;
                
                case 37:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RunIdleActionThree);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteIdleCommand);
                    return;
                
                case 38:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RunIdleActionOne);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteIdleCommand);
                    return;
                
                case 39:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.ExportMotion);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteVideoCommand);
                    return;
                
                case 40:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RunCleanup);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteVideoCommand);
                    return;
                
                case 41:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.ResetMotionPanel);
                    return;
                
                case 42:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Recalibrate);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteVideoCommand);
                    return;
                
                case 43:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.ToggleSkeletonDisplay);
                    return;
                
                case 44:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.StartCapture);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteNvArCommand);
                    return;
                
                case 45:
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.StartCaptureForced);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CanExecuteNvArCommand);
                    return;
                
                case 46:
                    this.mainMenu = ((System.Windows.Controls.Menu)(c));
                    return;
                
                case 47:
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(this.BuildRecentFilesMenu);
                    return;
                
                case 48:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.SaveProjectAs);
                    return;
                
                case 49:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.HandleNoOpClick);
                    return;
                
                case 50:
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(this.ForwardPasteCommand);
                    return;
                
                case 51:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.SaveProjectFileAs);
                    return;
                
                case 52:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnExitClick);
                    return;
                
                case 53:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.ResetAnimationEditor);
                    return;
                
                case 54:
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(this.PopulateRecentFiles);
                    return;
                
                case 55:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnCopyImageClick);
                    return;
                
                case 56:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnCopyBackgroundClick);
                    return;
                
                case 57:
                    this.optionalMenuItem = ((System.Windows.Controls.MenuItem)(c));
                    return;
                
                case 58:
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(this.OnReservedOne);
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuClosed += new System.Windows.RoutedEventHandler(this.OnReservedTwo);
                    return;
                
                case 59:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnReservedThree);
                    return;
                
                case 60:
                    this.optionalMenuSeparator = ((System.Windows.Controls.Separator)(c));
                    return;
                
                case 61:
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(this.BuildDisplayMenu);
                    return;
                
                case 62:
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(this.BuildResidualsMenu);
                    return;
                
                case 63:
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(this.OnHelpClick);
                    return;
                
                case 64:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.ApplyCameraResolution);
                    return;
                
                case 65:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.Set720pClick);
                    return;
                
                case 66:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OpenHelpPage);
                    return;
                
                case 67:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OpenLinkOne);
                    return;
                
                case 68:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OpenLinkTwo);
                    return;
                
                case 69:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OpenLinkThree);
                    return;
                
                case 70:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OpenLinkFour);
                    return;
                
                case 71:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OpenForumPage);
                    return;
                
                case 72:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationOne);
                    return;
                
                case 73:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationTwo);
                    return;
                
                case 74:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationThree);
                    return;
                
                case 75:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationFour);
                    return;
                
                case 76:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationFive);
                    return;
                
                case 77:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationSix);
                    return;
                
                case 78:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationSeven);
                    return;
                
                case 79:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationEight);
                    return;
                
                case 80:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnOperationNine);
                    return;
                
                case 81:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.HandleSecondaryOperation);
                    return;
                
                case 82:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.HandleDefaultOperation);
                    return;
                
                case 83:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnResetViewClick2);
                    return;
                
                case 84:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnHelpManualClick);
                    return;
                
                case 85:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnHelpSupportClick);
                    return;
                
                case 86:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.OnHelpFeedbackClick);
                    return;
                
                case 87:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.ForwardEvent);
                    return;
                
                case 88:
                    this.openButton = ((System.Windows.Controls.Button)(c));
                    return;
                
                case 89:
                    this.recentFilesContextMenu = ((System.Windows.Controls.ContextMenu)(c));
                    this.recentFilesContextMenu.Opened += new System.Windows.RoutedEventHandler(this.BuildRecentFilesMenu);
                    return;
                
                case 90:
                    this.saveButton = ((System.Windows.Controls.Button)(c));
                    return;
                
                case 91:
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(this.SaveProjectAs);
                    return;
                
                case 92:
                    this.actionButton = ((System.Windows.Controls.Button)(c));
                    return;
                
                case 93:
                    this.ModeRadioZero = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioZero.Checked += new System.Windows.RoutedEventHandler(this.ResetAnimationMode);
                    return;
                
                case 94:
                    this.ModeRadioOne = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioOne.Checked += new System.Windows.RoutedEventHandler(this.SelectAnimationOne);
                    return;
                
                case 95:
                    this.ModeRadioTwo = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioTwo.Checked += new System.Windows.RoutedEventHandler(this.SelectAnimationTwo);
                    return;
                
                case 96:
                    this.ModeRadioThree = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioThree.Checked += new System.Windows.RoutedEventHandler(this.SelectAnimationThree);
                    return;
                
                case 97:
                    this.ModeRadioFour = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioFour.Checked += new System.Windows.RoutedEventHandler(this.SelectAnimationFour);
                    return;
                
                case 98:
                    this.resetCharacterButton = ((System.Windows.Controls.Button)(c));
                    this.resetCharacterButton.Click += new System.Windows.RoutedEventHandler(this.OnResetCharacterClick);
                    return;
                
                case 99:
                    this.characterToolBar = ((System.Windows.Controls.ToolBar)(c));
                    return;
                
                case 100:
                    this.cameraToolBar = ((System.Windows.Controls.ToolBar)(c));
                    return;
                
                case 101:
                    this.toolBarButton = ((System.Windows.Controls.Button)(c));
                    return;
                
                case 102:
                    this.PosePanel = ((TimelineView)(c));
                    return;
                
                case 103:
                    this.toolBarTray = ((LabeledToolBarTray)(c));
                    return;
                
                case 104:
                    this.nameTextBox = ((System.Windows.Controls.TextBox)(c));
                    this.nameTextBox.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.ResetAndSelectName);
                    this.nameTextBox.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.CommitNameIfEdited);
                    this.nameTextBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.OnNameKeyDown);
                    return;
                
                case 105:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.OnRewindClicked);
                    return;
                
                case 106:
                    ((System.Windows.Controls.Primitives.RepeatButton)(c)).Click += new System.Windows.RoutedEventHandler(this.OnStepBackClicked);
                    return;
                
                case 107:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.ResetPlayback);
                    return;
                
                case 108:
                    ((System.Windows.Controls.Primitives.RepeatButton)(c)).Click += new System.Windows.RoutedEventHandler(this.StepForward);
                    return;
                
                case 109:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.SeekRegion);
                    return;
                
                case 110:
                    this.optionsComboBox = ((System.Windows.Controls.ComboBox)(c));
                    return;
                
                case 111:
                    ((System.Windows.Controls.ContextMenu)(c)).Opened += new System.Windows.RoutedEventHandler(this.ShowLeftHandMenu);
                    return;
                
                case 112:
                    ((System.Windows.Controls.ContextMenu)(c)).Opened += new System.Windows.RoutedEventHandler(this.ShowRightHandMenu);
                    return;
                
                case 113:
                    ((System.Windows.Controls.Grid)(c)).LayoutUpdated += new System.EventHandler(this.SaveColumnWidth);
                    ((System.Windows.Controls.Grid)(c)).SizeChanged += new System.Windows.SizeChangedEventHandler(this.AdjustColumnMaxWidth);
                    return;
                
                case 114:
                    this.sideColumn = ((System.Windows.Controls.ColumnDefinition)(c));
                    return;
                
                case 115:
                    this.bottomRow = ((System.Windows.Controls.RowDefinition)(c));
                    return;
                
                case 116:
                    this.sceneView = ((SceneView2)(c));
                    this.sceneView.DragEnter += new System.Windows.DragEventHandler(this.OnFileDragOver);
                    this.sceneView.DragOver += new System.Windows.DragEventHandler(this.OnFileDragOver);
                    this.sceneView.Drop += new System.Windows.DragEventHandler(this.OnFileDropped);
                    return;
                
                case 117:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.ResetPlayback);
                    return;
                
                case 118:
                    this.mainTabControl = ((System.Windows.Controls.TabControl)(c));
                    return;
                
                case 119:
                    this.sceneTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 120:
                    this.sceneTabContent = ((TabContentHost)(c));
                    return;
                
                case 121:
                    this.trackingTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 122:
                    this.calibrationPanel = ((SceneCalibrationPanel)(c));
                    return;
                
                case 123:
                    this.calibrationTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 124:
                    this.sceneControlPanel = ((SceneControlPanel)(c));
                    return;
                
                case 125:
                    this.sceneControlTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 126:
                    this.projectButtonsPanel = ((System.Windows.Controls.StackPanel)(c));
                    return;
                
                case 127:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.OpenProjectFileClick);
                    return;
                
                case 128:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.ExportProjectFile);
                    return;
                
                case 129:
                    this.cameraDragLabel = ((CameraDragLabel)(c));
                    return;
                
                case 130:
                    this.backgroundPanel = ((CameraRotateLabel)(c));
                    return;
                
                case 131:
                    this.cameraLabel = ((CameraFreeViewButton)(c));
                    return;
                
                case 132:
                    this.cameraDragHandle = ((CameraDragHandle)(c));
                    return;
                
                case 133:
                    ((System.Windows.Controls.Slider)(c)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.OnSceneScaleChanged2);
                    return;
                
                case 134:
                    this.lightLabel = ((DraggableLightLabel)(c));
                    return;
                
                case 135:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.RunIdleActionTwo);
                    return;
                
                case 136:
                    ((System.Windows.Controls.Slider)(c)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.OnSceneScaleChanged);
                    return;
                
                case 137:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.StopSession2);
                    return;
                
                case 138:
                    this.modeFiveToggle = ((System.Windows.Controls.Primitives.ToggleButton)(c));
                    this.modeFiveToggle.Click += new System.Windows.RoutedEventHandler(this.SelectModeFive);
                    return;
                
                case 139:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.ClearMovementDirection);
                    return;
                
                case 140:
                    this.modeSixToggle = ((System.Windows.Controls.Primitives.ToggleButton)(c));
                    this.modeSixToggle.Click += new System.Windows.RoutedEventHandler(this.SelectModeSix);
                    return;
                
                case 141:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.AttachView);
                    return;
                
                case 142:
                    this.clothingTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 143:
                    this.clothingView = ((ActorClothingView)(c));
                    return;
                
                case 144:
                    this.analysisTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 145:
                    this.analysisTabHost = ((TrackingPanel)(c));
                    return;
                
                case 146:
                    this.biomechTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 147:
                    this.biomechTabHost = ((VideoToolsPanel)(c));
                    return;
                
                case 148:
                    this.skeletonTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 149:
                    this.RecordingTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 150:
                    this.transferTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 151:
                    this.skeletonTabHost = ((MotionTransferPanel)(c));
                    return;
                
                case 152:
                    this.MotionTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 153:
                    this.MotionPanel = ((BatchPanel)(c));
                    return;
                
                case 154:
                    this.ExportTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                
                case 155:
                    ((System.Windows.Controls.Border)(c)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHelpSupportClick);
                    return;
                
                case 156:
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(this.OnHelpSupportClick);
                    return;
                
                case 157:
                    this.poseControl = ((BonesExportPanel)(c));
                    return;
                default:
                    this.initialized = true;
                    return;
            }
        }

        private void EnableResizing() {
            this.ResizeMode = System.Windows.ResizeMode.CanResize;
        }

        private void ShowExceptionDialog(System.Exception a) {
            global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194552319), a.UnwrapOne().Message);
        }

        private void ShowExceptionMessage(System.Exception a) {
            global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194552319), a.UnwrapOne().Message);
        }

        private void ApplyHandPoseToClip(evveTix.CharacterAnimation.TimelineClip a, ixmeDex.MruList.HandPoseMruListEntry c) {
            this.ApplyHandPose(a, c, true);
        }

        private void RemoveHandPoseFromClip(evveTix.CharacterAnimation.TimelineClip a, ixmeDex.MruList.HandPoseMruListEntry c) {
            this.ApplyHandPose(a, c, false);
        }

        private void SetSkeletonData(CharacterViewport.DnnSkeletonMode a) {
            this.session.DnnSkeleton = a;
        }

        private void SetShowSkeletonData(CharacterViewport.SkeletonDisplayMode a) {
            this.session.ShowSkeletonData = a;
        }

        private void SetSkeletonColor(CharacterViewport.SkeletonColorScheme a) {
            this.session.SkeletonColor = a;
        }

        private void SetShowResiduals(CharacterViewport.ResidualsDisplayMode a) {
            this.session.Scene.ShowResiduals = a;
        }

        sealed partial class HandPoseDispatcher : IClipMenuSource {

            private readonly RecentFileList<ixmeDex.MruList.HandPoseMruListEntry> handPoses;

            private readonly System.Action<evveTix.CharacterAnimation.TimelineClip, ixmeDex.MruList.HandPoseMruListEntry> applyPose;

            public HandPoseDispatcher(RecentFileList<ixmeDex.MruList.HandPoseMruListEntry> handPoses, System.Action<evveTix.CharacterAnimation.TimelineClip, ixmeDex.MruList.HandPoseMruListEntry> applyPose) {
                this.handPoses = handPoses;
                this.applyPose = applyPose;
            }
        }
    }
}
