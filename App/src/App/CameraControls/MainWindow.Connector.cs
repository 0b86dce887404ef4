/*
 * Connects the window's markup elements to this class. WPF's component loader calls Connect once
 * for each connection id in the markup. Most cases store the element in a field, attach handlers
 * to its events, or both. Command bindings get an Executed handler, and many also get a CanExecute
 * handler that decides whether the command is enabled. Small helpers pass display settings to the
 * motion context and scene, and show errors against this window. A nested menu builder turns
 * hand-pose list entries into menu items that apply a pose to a clip found from each item's
 * context. A nested shortcut handler builds a table keyed by modifier and then key, and hooks
 * preview key-down on the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace App.CameraControls
{
    internal sealed partial class MainWindow : MainWindowBase, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Each connection id matches one element in the markup, in markup order, so an id here
        /// must change together with the markup. The cast in each case must match the element's
        /// real type, or an InvalidCastException is thrown while the window loads. Cases that
        /// assign a field make that element reachable from code-behind. Cases that only attach
        /// handlers leave the element reachable only through the event sender.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode(), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never), System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // One handler can serve several ids. SaveProject is attached for ids 41 and 84, and
            // ResetPlayback for 100 and 110. RunToolThree is attached for 78, 144 and 145.
            // CanExecuteVideoCommand gates both 11 and 12, and OnCanExecuteVideo gates six video
            // commands. Changing one of these shared handlers changes every element that uses it.
            switch (connectionId)
            {
                // Ids 1 through 38 are CommandBindings. Executed runs when the bound command is
                // invoked from any menu item, button or input gesture that routes to this window.
                // A binding that has only an Executed handler is treated by WPF as always
                // executable.
                case 1:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnOpenProjectFile);
                    break;

                case 2:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnImportMotionFile);
                    break;

                // Save is the first binding with a CanExecute handler. When that handler reports
                // false, WPF disables every source bound to this command, not just one menu item.
                case 3:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnSaveProject);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteSave);
                    break;

                case 4:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnToggleLiveSession);
                    break;

                case 5:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnOpenMotionFile);
                    break;

                case 6:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnShowOptionsWindow);
                    break;

                // From here on, most bindings pair Executed with a shared CanExecute predicate.
                // WPF re-queries these predicates when it suggests a requery, so they should stay
                // cheap and free of side effects.
                case 7:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(StopPreview);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteHasFrames);
                    break;

                case 8:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(NavigateTimelinePrevious);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenDescriptorValid);
                    break;

                case 9:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(LoadMotionFile);
                    break;

                case 10:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(PlayTimelineClip);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteNotLiveSession);
                    break;

                case 11:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(ExportClip);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteVideoCommand);
                    break;

                case 12:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(ExportClipDirect);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteVideoCommand);
                    break;

                case 13:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(CopySelectedPose);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenDescriptorValid);
                    break;

                case 14:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(CopyPoseFiltered);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenCharacterLoaded);
                    break;

                case 15:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(CopyPoseFull);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenCharacterLoaded);
                    break;

                case 16:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(CopyPoseRelative);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenCharacterLoaded);
                    break;

                case 17:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(PastePose);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenPoseLoaded);
                    break;

                case 18:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(PastePoseAlternate);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenPoseLoaded);
                    break;

                case 19:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(SavePoseToFile);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenPoseLoaded);
                    break;

                case 20:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnOpenPoseFile);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenDescriptorValid);
                    break;

                case 21:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(UndoLastEdit);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenDescriptorValid);
                    break;

                case 22:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(RedoLastEdit);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenDescriptorValid);
                    break;

                case 23:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(ClearSelection);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteWhenDescriptorValid);
                    break;

                case 24:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnPreviousClipClicked);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteUndo);
                    break;

                case 25:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnNextClipClicked);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(CanExecuteRedo);
                    break;

                // Ids 26 and 27 attach no CanExecute handler, so their commands stay enabled
                // whatever state the window is in.
                case 26:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(RunToolOne);
                    break;

                case 27:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(FocusInputBox);
                    break;

                case 28:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnVideoFirstAction);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteVideo);
                    break;

                case 29:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnVideoSecondAction);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteVideo);
                    break;

                case 30:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnVideoFifthAction);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteVideo);
                    break;

                // Ids 31 to 33 share OnCanExecuteSession. Their three actions are enabled or
                // disabled together.
                case 31:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(RunProcessing);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteSession);
                    break;

                case 32:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(PauseProcessing);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteSession);
                    break;

                case 33:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(StartProcessing);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteSession);
                    break;

                case 34:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnVideoThirdAction);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteVideo);
                    break;

                case 35:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnVideoFourthAction);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteVideo);
                    break;

                case 36:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(ResetTimeline);
                    break;

                case 37:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnVideoSixthAction);
                    ((CommandBinding)target).CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteVideo);
                    break;

                case 38:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler(OnToggleSkeleton);
                    break;

                // From id 39 on, targets are concrete controls rather than command bindings. The
                // type in each cast must match the element declared in the markup.
                case 39:
                    this.mainMenu = (Menu)target;
                    break;

                // SubmenuOpened fires every time the submenu opens, so the handler can rebuild its
                // items on demand. The same handler is also attached to the Opened event of the
                // context menu stored for id 82.
                case 40:
                    ((MenuItem)target).SubmenuOpened += new RoutedEventHandler(OnRecentMenuOpening);
                    break;

                case 41:
                    ((MenuItem)target).Click += new RoutedEventHandler(SaveProject);
                    break;

                case 42:
                    ((MenuItem)target).Click += new RoutedEventHandler(OnPlaceholderClick);
                    break;

                case 43:
                    ((MenuItem)target).SubmenuOpened += new RoutedEventHandler(NavigateTimelineNext);
                    break;

                case 44:
                    ((MenuItem)target).Click += new RoutedEventHandler(ImportProjectFile);
                    break;

                case 45:
                    ((MenuItem)target).Click += new RoutedEventHandler(CloseWindow);
                    break;

                case 46:
                    ((MenuItem)target).Click += new RoutedEventHandler(ResetAnimationEditor);
                    break;

                case 47:
                    ((MenuItem)target).SubmenuOpened += new RoutedEventHandler(PopulateRecentFilesMenu);
                    break;

                case 48:
                    ((MenuItem)target).Click += new RoutedEventHandler(CopyPreviewImage);
                    break;

                case 49:
                    ((MenuItem)target).Click += new RoutedEventHandler(CopyBackgroundImage);
                    break;

                case 50:
                    this.menuItem = (MenuItem)target;
                    break;

                // Opened and closed handlers are attached as a pair, so any state set when the
                // submenu opens can be undone when it closes.
                case 51:
                    ((MenuItem)target).SubmenuOpened += new RoutedEventHandler(OnReservedAction1);
                    ((MenuItem)target).SubmenuClosed += new RoutedEventHandler(OnReservedAction2);
                    break;

                case 52:
                    ((MenuItem)target).Click += new RoutedEventHandler(OnReservedAction3);
                    break;

                case 53:
                    this.menuSeparator = (Separator)target;
                    break;

                case 54:
                    ((MenuItem)target).SubmenuOpened += new RoutedEventHandler(OnSkeletonMenuOpened);
                    break;

                case 55:
                    ((MenuItem)target).SubmenuOpened += new RoutedEventHandler(OnResidualsMenuOpened);
                    break;

                case 56:
                    ((MenuItem)target).SubmenuOpened += new RoutedEventHandler(OnPlaceholderAction);
                    break;

                case 57:
                    ((MenuItem)target).Click += new RoutedEventHandler(OnMatchCameraResolution);
                    break;

                case 58:
                    ((MenuItem)target).Click += new RoutedEventHandler(OnSetResolution720p);
                    break;

                case 59:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage);
                    break;

                case 60:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenWebLink1);
                    break;

                case 61:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenWebLink2);
                    break;

                case 62:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenWebLink3);
                    break;

                case 63:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenWebLink4);
                    break;

                case 64:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenSupportPage);
                    break;

                case 65:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage1);
                    break;

                case 66:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage2);
                    break;

                case 67:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage3);
                    break;

                case 68:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage4);
                    break;

                case 69:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage5);
                    break;

                case 70:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage6);
                    break;

                case 71:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage7);
                    break;

                case 72:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage8);
                    break;

                case 73:
                    ((MenuItem)target).Click += new RoutedEventHandler(OpenHelpPage9);
                    break;

                case 74:
                    ((MenuItem)target).Click += new RoutedEventHandler(RunSecondaryAction);
                    break;

                case 75:
                    ((MenuItem)target).Click += new RoutedEventHandler(RunPrimaryAction);
                    break;

                case 76:
                    ((MenuItem)target).Click += new RoutedEventHandler(OnRefreshRequested);
                    break;

                case 77:
                    ((MenuItem)target).Click += new RoutedEventHandler(RunToolTwo);
                    break;

                case 78:
                    ((MenuItem)target).Click += new RoutedEventHandler(RunToolThree);
                    break;

                case 79:
                    ((MenuItem)target).Click += new RoutedEventHandler(RunToolFour);
                    break;

                case 80:
                    ((MenuItem)target).Click += new RoutedEventHandler(OnExportRequested);
                    break;

                case 81:
                    // The button is only stored. Its clicks go through whatever command or menu
                    // the markup assigns to it.
                    this.menuButton = (Button)target;
                    break;

                // The field is assigned first so that the Opened subscription goes through the
                // stored reference.
                case 82:
                    this.recentFilesMenu = (ContextMenu)target;
                    this.recentFilesMenu.Opened += new RoutedEventHandler(OnRecentMenuOpening);
                    break;

                case 83:
                    this.pinButton = (Button)target;
                    break;

                case 84:
                    ((MenuItem)target).Click += new RoutedEventHandler(SaveProject);
                    break;

                case 85:
                    this.toolButton = (Button)target;
                    break;

                // Checked fires only when a radio button becomes checked, never when it is
                // cleared. That is why each of the five modes has its own handler.
                case 86:
                    this.animationModeZeroRadio = (RadioButton)target;
                    this.animationModeZeroRadio.Checked += new RoutedEventHandler(OnAnimationModeZero);
                    break;

                case 87:
                    this.animationModeOneRadio = (RadioButton)target;
                    this.animationModeOneRadio.Checked += new RoutedEventHandler(OnAnimationModeOne);
                    break;

                case 88:
                    this.animationModeTwoRadio = (RadioButton)target;
                    this.animationModeTwoRadio.Checked += new RoutedEventHandler(OnAnimationModeTwo);
                    break;

                case 89:
                    this.animationModeThreeRadio = (RadioButton)target;
                    this.animationModeThreeRadio.Checked += new RoutedEventHandler(OnAnimationModeThree);
                    break;

                case 90:
                    this.animationModeFourRadio = (RadioButton)target;
                    this.animationModeFourRadio.Checked += new RoutedEventHandler(OnAnimationModeFour);
                    break;

                // The delete button is stored in a field and also wired directly to
                // DeleteSelection, without going through a command binding.
                case 91:
                    this.deleteButton = (Button)target;
                    this.deleteButton.Click += new RoutedEventHandler(DeleteSelection);
                    break;

                case 92:
                    this.mainToolBar = (ToolBar)target;
                    break;

                case 93:
                    this.playbackToolBar = (ToolBar)target;
                    break;

                case 94:
                    this.playbackButton = (Button)target;
                    break;

                case 95:
                    this.frameNavigator = (FrameNavigator)target;
                    break;

                case 96:
                    this.viewport = (LabelledToolBarTray)target;
                    break;

                // Gaining focus, losing focus and key-down on the value box each have their own
                // handler. Edits can therefore finish either when focus leaves the box or from a
                // key press.
                case 97:
                    this.valueTextBox = (TextBox)target;
                    this.valueTextBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(SelectAllInput);
                    this.valueTextBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnValueTextBoxLostFocus);
                    this.valueTextBox.KeyDown += new KeyEventHandler(OnValueTextBoxKeyDown);
                    break;

                case 98:
                    ((Button)target).Click += new RoutedEventHandler(SeekToRegionStart);
                    break;

                // A RepeatButton raises Click again and again while it is held down, so holding it
                // steps back repeatedly. The step-forward button at id 101 works the same way.
                case 99:
                    ((RepeatButton)target).Click += new RoutedEventHandler(StepBackFrame);
                    break;

                case 100:
                    ((Button)target).Click += new RoutedEventHandler(ResetPlayback);
                    break;

                case 101:
                    ((RepeatButton)target).Click += new RoutedEventHandler(StepForwardFrame);
                    break;

                case 102:
                    ((Button)target).Click += new RoutedEventHandler(SeekToRegionEnd);
                    break;

                case 103:
                    this.optionComboBox = (ComboBox)target;
                    break;

                case 104:
                    ((ContextMenu)target).Opened += new RoutedEventHandler(OnLeftHandMenuOpening);
                    break;

                case 105:
                    ((ContextMenu)target).Opened += new RoutedEventHandler(OnRightHandMenuOpening);
                    break;

                // LayoutUpdated is raised after every layout pass in the window, not only when
                // this grid changes. SaveColumnWidth therefore runs often and should return
                // quickly when nothing has changed. SizeChanged fires only when this grid's own
                // size changes.
                case 106:
                    ((Grid)target).LayoutUpdated += new EventHandler(SaveColumnWidth);
                    ((Grid)target).SizeChanged += new SizeChangedEventHandler(OnViewportSizeChanged);
                    break;

                case 107:
                    this.sidePanelColumn = (ColumnDefinition)target;
                    break;

                case 108:
                    this.timelineRow = (RowDefinition)target;
                    break;

                // DragEnter and DragOver share one handler, so the drop effect is set both when a
                // drag enters the scene and while it moves over it. Drop is handled on its own.
                case 109:
                    this.sceneContext = (SceneContext)target;
                    this.sceneContext.DragEnter += new DragEventHandler(OnFileDragOver);
                    this.sceneContext.DragOver += new DragEventHandler(OnFileDragOver);
                    this.sceneContext.Drop += new DragEventHandler(OnFileDrop);
                    break;

                case 110:
                    ((Button)target).Click += new RoutedEventHandler(ResetPlayback);
                    break;

                case 111:
                    this.MainTabs = (TabControl)target;
                    break;

                case 112:
                    this.modelTab = (TabItem)target;
                    break;

                case 113:
                    this.modelTabContent = (ModelTabContent)target;
                    break;

                case 114:
                    this.poseTab = (TabItem)target;
                    break;

                case 115:
                    this.poseTabContent = (PoseTabContent)target;
                    break;

                case 116:
                    this.hierarchyTab = (TabItem)target;
                    break;

                case 117:
                    this.EditorPanel = (HierarchyPanel)target;
                    break;

                case 118:
                    this.FileTab = (TabItem)target;
                    break;

                case 119:
                    this.timelineStack = (StackPanel)target;
                    break;

                case 120:
                    ((Button)target).Click += new RoutedEventHandler(BrowseForFile);
                    break;

                case 121:
                    ((Button)target).Click += new RoutedEventHandler(ImportAnimationFile);
                    break;

                case 122:
                    this.ViewportPanel = (TimelinePanel)target;
                    break;

                case 123:
                    this.SkeletonPanel = (CameraPanel)target;
                    break;

                case 124:
                    this.MotionPanel = (LightPanel)target;
                    break;

                case 125:
                    this.TimelinePanel = (MarkerPanel)target;
                    break;

                // The handler receives the slider's old and new values as doubles each time the
                // value changes, including changes made from code.
                case 126:
                    ((Slider)target).ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnTimelineScrollChanged);
                    break;

                case 127:
                    this.sceneView = (SceneView)target;
                    break;

                case 128:
                    ((Button)target).Click += new RoutedEventHandler(StopProcessing);
                    break;

                case 129:
                    ((Slider)target).ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnSceneZoomChanged);
                    break;

                case 130:
                    ((Button)target).Click += new RoutedEventHandler(ResetScene);
                    break;

                // Click on a ToggleButton fires after IsChecked has already flipped, so
                // ToggleSelectedMode sees the new state.
                case 131:
                    this.AnimationToggle = (ToggleButton)target;
                    this.AnimationToggle.Click += new RoutedEventHandler(ToggleSelectedMode);
                    break;

                case 132:
                    ((Button)target).Click += new RoutedEventHandler(AttachToContext);
                    break;

                case 133:
                    this.AnalysisTab = (TabItem)target;
                    break;

                case 134:
                    this.MotionPanel2 = (AnalysisPanel)target;
                    break;

                case 135:
                    this.lightTab = (TabItem)target;
                    break;

                case 136:
                    this.SummaryPanel = (BonePanel)target;
                    break;

                case 137:
                    this.boneTab = (TabItem)target;
                    break;

                case 138:
                    this.CalibrationTab = (TabItem)target;
                    break;

                case 139:
                    this.ExportTab = (TabItem)target;
                    break;

                case 140:
                    this.TimelinePanel2 = (LightSettingsPanel)target;
                    break;

                case 141:
                    this.TrackTab = (TabItem)target;
                    break;

                case 142:
                    this.TrackPanel = (BatchPanel)target;
                    break;

                case 143:
                    this.batchTab = (TabItem)target;
                    break;

                // RunToolThree is also used as a RoutedEventHandler. It can back a
                // MouseButtonEventHandler here because MouseButtonEventArgs derives from
                // RoutedEventArgs and delegates accept a method with a less derived parameter
                // type.
                case 144:
                    ((Border)target).MouseDown += new MouseButtonEventHandler(RunToolThree);
                    break;

                case 145:
                    ((Button)target).Click += new RoutedEventHandler(RunToolThree);
                    break;

                case 146:
                    this.overlayPanel = (OverlayPanel)target;
                    break;

                // Any id outside 1 to 146 lands here and sets contentLoaded instead of wiring an
                // element.
                default:
                    this.contentLoaded = true;
                    break;
            }
        }

        /// <summary>
        /// Sets the window to CanResize, so the user can resize it with the normal window frame.
        /// </summary>
        private void EnableResize()
        {
            this.ResizeMode = System.Windows.ResizeMode.CanResize;
        }

        private void InitializeMotionContext()
        {
            // Forwards to the motion context's Initialize, passing false.
            this.mocapContext.Initialize(false);
        }

        private void ShowError(System.Exception error)
        {
            // The owner window is this one, so the dialog is modal to it. The title comes from the
            // string table, and the message comes from the exception after passing it through
            // UnwrapOne.
            DialogService.ShowErrorDialog((System.Windows.Window)this, StringTable.GetString(563254513), cytaRia.ExceptionExtensions.UnwrapOne(error).Message);
        }

        /// <summary>
        /// Matches the two-argument Action shape that HandPoseMenuBuilder takes, so it can be
        /// handed over as its applyPose callback. It fixes the third argument of ApplyHandPose to
        /// true.
        /// </summary>
        private void ApplyHandPoseToClip(evveTix.CharacterAnimation.TimelineClip clip, ixmeDex.MruList.HandPoseMruListEntry entry)
        {
            this.ApplyHandPose(clip, entry, true);
        }

        /// <summary>
        /// Copies the mode into the motion context's ShowSkeletonData. The only work done is that
        /// single assignment.
        /// </summary>
        private void SetSkeletonVisibility(CharacterEditor.SkeletonDisplayMode mode)
        {
            evveTix.MotionCapture.MocapContext context = this.mocapContext;
            context.ShowSkeletonData = mode;
        }

        /// <summary>
        /// Sets ShowResiduals on the scene held by the motion context. Because the context's
        /// current Scene is read on each call, a replaced scene also gets the setting.
        /// </summary>
        private void SetResidualVisibility(CharacterEditor.ResidualDisplayMode mode)
        {
            CharacterEditor scene = this.mocapContext.Scene;
            scene.ShowResiduals = mode;
        }

        /// <summary>
        /// Builds hand-pose menu items from a bounded list of entries. Choosing an item calls
        /// applyPose with the clip found for that item and the chosen entry.
        /// </summary>
        private sealed class HandPoseMenuBuilder : IContextMenuProvider
        {
            /// <summary>
            /// The entries are the source list read on every build, so changes to the list show up
            /// the next time the menu is built.
            /// </summary>
            private readonly BoundedList<ixmeDex.MruList.HandPoseMruListEntry> entries;
            private readonly System.Action<evveTix.CharacterAnimation.TimelineClip, ixmeDex.MruList.HandPoseMruListEntry> applyPose;

            public HandPoseMenuBuilder(BoundedList<ixmeDex.MruList.HandPoseMruListEntry> entries, System.Action<evveTix.CharacterAnimation.TimelineClip, ixmeDex.MruList.HandPoseMruListEntry> applyPose)
            {
                this.entries = entries;
                this.applyPose = applyPose;
            }

            /// <summary>
            /// A temporary ContextMenu is used only as a container for PopulateMenu. The items are
            /// copied to an array and the menu is then cleared, which detaches them from their
            /// logical parent. Without that clear, adding the items to another menu would throw an
            /// InvalidOperationException because they would still have a parent. Cast requires
            /// every item PopulateMenu adds to be a MenuItem. Passing int.MaxValue as the limit
            /// means every entry in the list is included.
            /// </summary>
            public IEnumerable<MenuItem> BuildMenuItems()
            {
                ContextMenu menu = new ContextMenu();
                this.entries.PopulateMenu(menu.Items, new System.Action<MenuItem, ixmeDex.MruList.HandPoseMruListEntry>(ResolveClip), int.MaxValue);
                MenuItem[] items = menu.Items.Cast<MenuItem>().ToArray();
                menu.Items.Clear();
                return items;
            }

            /// <summary>
            /// Looks for the clip in this order: the item's DataContext, then its Tag, then the
            /// parent element's DataContext, then the parent's Tag. The first non-null match wins.
            /// If none of them holds a TimelineClip, applyPose is still called, with a null clip.
            /// </summary>
            private void ResolveClip(MenuItem item, ixmeDex.MruList.HandPoseMruListEntry entry)
            {
                evveTix.CharacterAnimation.TimelineClip clip = item.DataContext as evveTix.CharacterAnimation.TimelineClip;
                if (clip == null)
                {
                    clip = item.Tag as evveTix.CharacterAnimation.TimelineClip;
                }
                if (clip == null)
                {
                    // This runs when the item is chosen, after it has been moved into its final
                    // menu, so Parent is that menu and not the temporary one. An item whose parent
                    // is not a FrameworkElement skips this step.
                    FrameworkElement parent = item.Parent as FrameworkElement;
                    if (parent != null)
                    {
                        clip = parent.DataContext as evveTix.CharacterAnimation.TimelineClip ?? parent.Tag as evveTix.CharacterAnimation.TimelineClip;
                    }
                }
                this.applyPose.Invoke(clip, entry);
            }
        }

        private sealed partial class ShortcutHandler
        {
            /// <summary>
            /// The window owns the handler's registration. The handler keeps a reference to the
            /// window so that shortcut actions can act on it.
            /// </summary>
            private readonly MainWindow window;
            /// <summary>
            /// The outer key is the exact set of modifiers held down and the inner key is the
            /// pressed key. The value is the action to run with the key event.
            /// </summary>
            private readonly Dictionary<ModifierKeys, Dictionary<Key, System.Action<KeyEventArgs>>> shortcuts;

            public ShortcutHandler(MainWindow window)
            {
                // Casting to object compares the reference directly, so no overloaded equality
                // operator is involved in the null check.
                if ((object)window == null)
                {
                    throw new System.ArgumentNullException(StringTable.GetString(563284874));
                }
                this.window = window;
                this.shortcuts = BuildShortcutTable();
                // The handler is registered for preview key-down on the window. It therefore sees
                // key presses before the focused control inside the window handles them.
                Keyboard.AddPreviewKeyDownHandler((DependencyObject)window, new KeyEventHandler(OnPreviewKeyDown));
            }

            /// <summary>
            /// Three modifier states are registered: None, Shift and Control. Lookups use the exact
            /// modifier value, so a combination such as Control plus Shift is a separate key that
            /// this table does not contain. Dictionary.Add throws if the same modifier is added
            /// twice, so each state must appear only once.
            /// </summary>
            private Dictionary<ModifierKeys, Dictionary<Key, System.Action<KeyEventArgs>>> BuildShortcutTable()
            {
                Dictionary<ModifierKeys, Dictionary<Key, System.Action<KeyEventArgs>>> table = new Dictionary<ModifierKeys, Dictionary<Key, System.Action<KeyEventArgs>>>();
                table.Add(ModifierKeys.None, BuildPrimaryShortcuts());
                table.Add(ModifierKeys.Shift, BuildExtraShortcuts());
                table.Add(ModifierKeys.Control, BuildRepeatShortcuts());
                return table;
            }
        }
    }
}
