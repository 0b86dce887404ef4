namespace ActorWardrobe
{
    internal sealed partial class MainWindow2 : EditorWindowBase, System.Windows.Markup.IComponentConnector
    {
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int a, object c)
        {
            switch (a)
            {
            case 1:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteCommandOne);
                    return;
                }
            case 2:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteCommandTwo);
                    return;
                }
            case 3:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteSaveCommand);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteSave);
                    return;
                }
            case 4:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteCommandThree);
                    return;
                }
            case 5:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteCommandFour);
                    return;
                }
            case 6:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteCommandFive);
                    return;
                }
            case 7:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteFramesCommand);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteHasFrames);
                    return;
                }
            case 8:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ForwardFirstTimelineCommand);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProjectValid);
                    return;
                }
            case 9:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(BrowseAndOpenFile);
                    return;
                }
            case 10:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ForwardClipCommand);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfNotLive);
                    return;
                }
            case 11:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExportClipWithCallback);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfVideoOpen);
                    return;
                }
            case 12:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExportClipDirect);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfVideoOpen);
                    return;
                }
            case 13:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(CopyCurrentPose);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProjectValid);
                    return;
                }
            case 14:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(CopyPoseJoints);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteHasCharacter);
                    return;
                }
            case 15:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(CopyPoseJointsFull);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteHasCharacter);
                    return;
                }
            case 16:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(CopyPoseTransform);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteHasCharacter);
                    return;
                }
            case 17:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(PastePoseToScene);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteHasPose);
                    return;
                }
            case 18:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(PastePoseToSelection);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteHasPose);
                    return;
                }
            case 19:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(OnSavePose);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteHasPose);
                    return;
                }
            case 20:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(OnOpenPoseFile);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProjectValid);
                    return;
                }
            case 21:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(InvokeEditorActionOne);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProjectValid);
                    return;
                }
            case 22:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(InvokeEditorActionTwo);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProjectValid);
                    return;
                }
            case 23:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(InvokeEditorActionThree);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProjectValid);
                    return;
                }
            case 24:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(OnUndoClick);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteUndo);
                    return;
                }
            case 25:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(OnRedoClick);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteRedo);
                    return;
                }
            case 26:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(RunStoredActionA);
                    return;
                }
            case 27:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(FocusInputTextBox);
                    return;
                }
            case 28:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteProjectCommandOne);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfReady);
                    return;
                }
            case 29:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteProjectCommandTwo);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfReady);
                    return;
                }
            case 30:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteProjectCommandThree);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfReady);
                    return;
                }
            case 31:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(RunProcessingTask);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProcessingCommand);
                    return;
                }
            case 32:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(PauseProcessing);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProcessingCommand);
                    return;
                }
            case 33:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(StartProcessing);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteProcessingCommand);
                    return;
                }
            case 34:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteProjectCommandFour);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfReady);
                    return;
                }
            case 35:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteProjectCommandFive);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfReady);
                    return;
                }
            case 36:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(OnCheckUpdateClick);
                    return;
                }
            case 37:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteProjectCommandSix);
                    ((System.Windows.Input.CommandBinding)(c)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanExecuteIfReady);
                    return;
                }
            case 38:
                {
                    ((System.Windows.Input.CommandBinding)(c)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(ExecuteCommandSix);
                    return;
                }
            case 39:
                {
                    this.mainMenu = ((System.Windows.Controls.Menu)(c));
                    return;
                }
            case 40:
                {
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(OnOpenMenuOpened);
                    return;
                }
            case 41:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(OnOpenItemClick);
                    return;
                }
            case 42:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(HandleMenuClickOne);
                    return;
                }
            case 43:
                {
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(ForwardSecondTimelineCommand);
                    return;
                }
            case 44:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(SaveProjectFile);
                    return;
                }
            case 45:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(CloseWindow);
                    return;
                }
            case 46:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(ResetEditorLayout);
                    return;
                }
            case 47:
                {
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(PopulateRecentMenu);
                    return;
                }
            case 48:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(CopyFrameImage);
                    return;
                }
            case 49:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(CopyBackgroundImage);
                    return;
                }
            case 50:
                {
                    this.optionalMenuItem = ((System.Windows.Controls.MenuItem)(c));
                    return;
                }
            case 51:
                {
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(HandleNoOpOne);
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuClosed += new System.Windows.RoutedEventHandler(HandleNoOpTwo);
                    return;
                }
            case 52:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(HandleNoOpThree);
                    return;
                }
            case 53:
                {
                    this.optionalSeparator = ((System.Windows.Controls.Separator)(c));
                    return;
                }
            case 54:
                {
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(OnSubmenuOpenedOne);
                    return;
                }
            case 55:
                {
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(OnSubmenuOpenedTwo);
                    return;
                }
            case 56:
                {
                    ((System.Windows.Controls.MenuItem)(c)).SubmenuOpened += new System.Windows.RoutedEventHandler(OnSubmenuOpenedThree);
                    return;
                }
            case 57:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(HandleMenuClickTwo);
                    return;
                }
            case 58:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(HandleMenuClickThree);
                    return;
                }
            case 59:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(OpenHelpLink);
                    return;
                }
            case 60:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(OpenLinkOne);
                    return;
                }
            case 61:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(OpenLinkTwo);
                    return;
                }
            case 62:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(OpenLinkThree);
                    return;
                }
            case 63:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(OpenLinkFour);
                    return;
                }
            case 64:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(OpenSupportLink);
                    return;
                }
            case 65:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionOne);
                    return;
                }
            case 66:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionTwo);
                    return;
                }
            case 67:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionThree);
                    return;
                }
            case 68:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionFour);
                    return;
                }
            case 69:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionFive);
                    return;
                }
            case 70:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionSix);
                    return;
                }
            case 71:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionSeven);
                    return;
                }
            case 72:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionEight);
                    return;
                }
            case 73:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunActionNine);
                    return;
                }
            case 74:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(ShowDiagnosticsPanel);
                    return;
                }
            case 75:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(ShowSettingsPanel);
                    return;
                }
            case 76:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(HandleMenuClickFour);
                    return;
                }
            case 77:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunStoredActionB);
                    return;
                }
            case 78:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunStoredActionC);
                    return;
                }
            case 79:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(RunStoredActionD);
                    return;
                }
            case 80:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(HandleMenuClickFive);
                    return;
                }
            case 81:
                {
                    this.toolBarButtonOne = ((System.Windows.Controls.Button)(c));
                    return;
                }
            case 82:
                {
                    this.toolBarContextMenu = ((System.Windows.Controls.ContextMenu)(c));
                    this.toolBarContextMenu.Opened += new System.Windows.RoutedEventHandler(OnOpenMenuOpened);
                    return;
                }
            case 83:
                {
                    this.toolBarButtonTwo = ((System.Windows.Controls.Button)(c));
                    return;
                }
            case 84:
                {
                    ((System.Windows.Controls.MenuItem)(c)).Click += new System.Windows.RoutedEventHandler(OnOpenItemClick);
                    return;
                }
            case 85:
                {
                    this.toolBarButtonThree = ((System.Windows.Controls.Button)(c));
                    return;
                }
            case 86:
                {
                    this.ModeRadioButton0 = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioButton0.Checked += new System.Windows.RoutedEventHandler(OnMode0Checked);
                    return;
                }
            case 87:
                {
                    this.ModeRadioButton1 = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioButton1.Checked += new System.Windows.RoutedEventHandler(OnMode1Checked);
                    return;
                }
            case 88:
                {
                    this.ModeRadioButton2 = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioButton2.Checked += new System.Windows.RoutedEventHandler(OnMode2Checked);
                    return;
                }
            case 89:
                {
                    this.ModeRadioButton3 = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioButton3.Checked += new System.Windows.RoutedEventHandler(OnMode3Checked);
                    return;
                }
            case 90:
                {
                    this.ModeRadioButton4 = ((System.Windows.Controls.RadioButton)(c));
                    this.ModeRadioButton4.Checked += new System.Windows.RoutedEventHandler(OnMode4Checked);
                    return;
                }
            case 91:
                {
                    this.editorActionButton = ((System.Windows.Controls.Button)(c));
                    this.editorActionButton.Click += new System.Windows.RoutedEventHandler(InvokeEditorActionFour);
                    return;
                }
            case 92:
                {
                    this.mainToolBar = ((System.Windows.Controls.ToolBar)(c));
                    return;
                }
            case 93:
                {
                    this.modeToolBar = ((System.Windows.Controls.ToolBar)(c));
                    return;
                }
            case 94:
                {
                    this.toolBarButtonFour = ((System.Windows.Controls.Button)(c));
                    return;
                }
            case 95:
                {
                    this.handPoseSelector = ((HandPoseSelector)(c));
                    return;
                }
            case 96:
                {
                    this.labelledToolBarTray = ((LabelledToolBarTray)(c));
                    return;
                }
            case 97:
                {
                    this.inputTextBox = ((System.Windows.Controls.TextBox)(c));
                    this.inputTextBox.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(SelectAllInput);
                    this.inputTextBox.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(CommitTextBoxValue);
                    this.inputTextBox.KeyDown += new System.Windows.Input.KeyEventHandler(HandleInputKey);
                    return;
                }
            case 98:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(OnTransportButtonOneClick);
                    return;
                }
            case 99:
                {
                    ((System.Windows.Controls.Primitives.RepeatButton)(c)).Click += new System.Windows.RoutedEventHandler(OnTransportButtonTwoClick);
                    return;
                }
            case 100:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(OnTransportButtonThreeClick);
                    return;
                }
            case 101:
                {
                    ((System.Windows.Controls.Primitives.RepeatButton)(c)).Click += new System.Windows.RoutedEventHandler(OnTransportButtonFourClick);
                    return;
                }
            case 102:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(OnTransportButtonFiveClick);
                    return;
                }
            case 103:
                {
                    this.selectionComboBox = ((System.Windows.Controls.ComboBox)(c));
                    return;
                }
            case 104:
                {
                    ((System.Windows.Controls.ContextMenu)(c)).Opened += new System.Windows.RoutedEventHandler(OnLeftHandMenuOpening);
                    return;
                }
            case 105:
                {
                    ((System.Windows.Controls.ContextMenu)(c)).Opened += new System.Windows.RoutedEventHandler(OnRightHandMenuOpening);
                    return;
                }
            case 106:
                {
                    ((System.Windows.Controls.Grid)(c)).LayoutUpdated += new System.EventHandler(OnViewportGridLayoutUpdated);
                    ((System.Windows.Controls.Grid)(c)).SizeChanged += new System.Windows.SizeChangedEventHandler(OnViewportGridSizeChanged);
                    return;
                }
            case 107:
                {
                    this.sideColumn = ((System.Windows.Controls.ColumnDefinition)(c));
                    return;
                }
            case 108:
                {
                    this.bottomRow = ((System.Windows.Controls.RowDefinition)(c));
                    return;
                }
            case 109:
                {
                    this.sceneViewport = ((SceneViewport)(c));
                    this.sceneViewport.DragEnter += new System.Windows.DragEventHandler(OnFileDragOver);
                    this.sceneViewport.DragOver += new System.Windows.DragEventHandler(OnFileDragOver);
                    this.sceneViewport.Drop += new System.Windows.DragEventHandler(OnFileDrop);
                    return;
                }
            case 110:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(OnTransportButtonThreeClick);
                    return;
                }
            case 111:
                {
                    this.mainTabControl = ((System.Windows.Controls.TabControl)(c));
                    return;
                }
            case 112:
                {
                    this.projectTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 113:
                {
                    this.projectPanel = ((ProjectPanel)(c));
                    return;
                }
            case 114:
                {
                    this.captureTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 115:
                {
                    this.captureControl = ((CaptureControl)(c));
                    return;
                }
            case 116:
                {
                    this.trackingTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 117:
                {
                    this.trackingPanel = ((TrackingPanel)(c));
                    return;
                }
            case 118:
                {
                    this.sceneTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 119:
                {
                    this.sceneStackPanel = ((System.Windows.Controls.StackPanel)(c));
                    return;
                }
            case 120:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(BrowseAndLoadProject);
                    return;
                }
            case 121:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(SaveProjectCopy);
                    return;
                }
            case 122:
                {
                    this.cameraDragLabel = ((CameraDragLabel)(c));
                    return;
                }
            case 123:
                {
                    this.sceneDragLabel = ((SceneDragLabel)(c));
                    return;
                }
            case 124:
                {
                    this.actorDragLabel = ((ActorDragLabel)(c));
                    return;
                }
            case 125:
                {
                    this.propDragLabel = ((PropDragLabel)(c));
                    return;
                }
            case 126:
                {
                    ((System.Windows.Controls.Slider)(c)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(OnPlaybackPositionChanged);
                    return;
                }
            case 127:
                {
                    this.lightDragLabel = ((LightDragLabel)(c));
                    return;
                }
            case 128:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(CancelProcessing);
                    return;
                }
            case 129:
                {
                    ((System.Windows.Controls.Slider)(c)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(OnTimelineScaleChanged);
                    return;
                }
            case 130:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(ExecuteProjectAction);
                    return;
                }
            case 131:
                {
                    this.editorModeToggle = ((System.Windows.Controls.Primitives.ToggleButton)(c));
                    this.editorModeToggle.Click += new System.Windows.RoutedEventHandler(SwitchEditorMode);
                    return;
                }
            case 132:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(OnPoseSaveRequested);
                    return;
                }
            case 133:
                {
                    this.clothingTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 134:
                {
                    this.clothingPanel = ((ClothingPanel)(c));
                    return;
                }
            case 135:
                {
                    this.poseTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 136:
                {
                    this.posePanel = ((PosePanel)(c));
                    return;
                }
            case 137:
                {
                    this.extraTabOne = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 138:
                {
                    this.extraTabTwo = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 139:
                {
                    this.targetCharacterTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 140:
                {
                    this.TimelinePanel = ((TargetCharacterPanel)(c));
                    return;
                }
            case 141:
                {
                    this.exportTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 142:
                {
                    this.ExportPanel = ((ExportView)(c));
                    return;
                }
            case 143:
                {
                    this.SecondExportTab = ((System.Windows.Controls.TabItem)(c));
                    return;
                }
            case 144:
                {
                    ((System.Windows.Controls.Border)(c)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(RunStoredActionC);
                    return;
                }
            case 145:
                {
                    ((System.Windows.Controls.Button)(c)).Click += new System.Windows.RoutedEventHandler(RunStoredActionC);
                    return;
                }
            case 146:
                {
                    this.biomechEditorView = ((BiomechEditorView)(c));
                    return;
                }
            default:
                {
                    this.contentLoaded = true;
                    return;
                }
            }
        }
        private zensaNix.PowerManagement.Denies GetPowerDenies()
        {
            if (mocapContext != null && mocapContext.IsPlayingOrProcessing)
            {
                return zensaNix.PowerManagement.Denies.SystemSleep | zensaNix.PowerManagement.Denies.DisplaySleep;
            }
            return zensaNix.PowerManagement.Denies.None;
        }
        private void AllowResize()
        {
            ResizeMode = System.Windows.ResizeMode.CanResize;
        }
        private void ShowError(System.Exception a)
        {
            MessageService.ShowErrorMessage(this, StringLookup.Get(-2113592007), cytaRia.ExceptionExtensions.UnwrapOne(a).Message);
        }
        private void ApplyPoseEntry(evveTix.CharacterAnimation.TimelineClip a, ixmeDex.MruList.HandPoseMruListEntry c)
        {
            ApplyHandPose(a, c, true);
        }
        private void SetSkeletonColor(MocapScene.SkeletonColor a)
        {
            mocapContext.SkeletonColor = a;
        }
        private void SetShowSkeletonData(MocapScene.SkeletonDisplayMode a)
        {
            mocapContext.ShowSkeletonData = a;
        }
        private sealed class ValueMatcher<T0>
        {
            public T0 Value;
            internal bool MatchesValue(T0 a)
            {
                return a.Equals(Value);
            }
        }
        private sealed class LoadRequest
        {
            public MainWindow2 Owner;
            public string FilePath;
            internal void RunAndWait()
            {
                MainWindow2.WaitHandleSource a = new MainWindow2.WaitHandleSource(this.Owner, this.FilePath);
                this.Owner.mocapContext.SendLoadMessage(this.FilePath, a);
                RecentFiles.Add(this.FilePath);
                a.GetWaitHandle().WaitOne();
            }
        }
        private sealed partial class KeyBindingHandler
        {
            private readonly MainWindow2 window;
            private readonly System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>> bindings;
            public KeyBindingHandler(MainWindow2 a)
            {
                if ((object)a == null)
                {
                    throw new System.ArgumentNullException(StringLookup.Get(-2113619476));
                }
                this.window = a;
                this.bindings = this.BuildKeyBindings();
                System.Windows.Input.Keyboard.AddPreviewKeyDownHandler(a, new System.Windows.Input.KeyEventHandler(this.DispatchKeyDown));
            }
            private System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>> BuildKeyBindings()
            {
                System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>> a = new System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>>();
                a.Add(System.Windows.Input.ModifierKeys.None, this.BuildPlainBindings());
                a.Add(System.Windows.Input.ModifierKeys.Shift, this.BuildShiftBindings());
                a.Add(System.Windows.Input.ModifierKeys.Control, this.BuildAltBindings());
                return a;
            }
        }
    }
}
