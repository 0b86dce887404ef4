/*
 * Window event handlers and small helper classes that tie the editor's scene, recent-pose list,
 * project loading, error dialogs and keyboard shortcuts together. Load and save errors, and failed
 * project loads, all end in a dialog built from a looked-up title and the exception message. The
 * nested classes each hold what one callback needs: a recent-pose list and its selection action,
 * an export dialog and its owner, or a path and its error. RadioKeyHandlers builds a two-level
 * shortcut table once in its constructor and then routes every preview key press on the window
 * through it. It does this only while a session exists and no enabled text-entry control has
 * focus.
 */
namespace App.Ui
{
    public sealed partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        
        /// <summary>
        /// View control whose Scene supplies the selected bone read by
        /// HandleSelectionPropertyChanged.
        /// </summary>
        internal CharacterViewControl
        Context;
        
        /// <summary>
        /// Profile selector kept in step with the scene's selected bone.
        /// </summary>
        internal BoneProfileSelector
        BoneSelection;
        
        private void HandleSelectionPropertyChanged(
                    object sender, 
                    System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only one property name, looked up by key, triggers a refresh; every other change
            // notification is ignored.
            if ((e.PropertyName == LookupStrings.fys(-1053625106)))
            {
                // Hands the scene's current selected bone to the selector, so the selector follows
                // selection changes made anywhere in the scene.
                this.BoneSelection.SelectProfileForBone(this.Context.Scene.SelectedBone);
            }
        }
        
        private void ReportLoadError(
                    System.Exception error)
        {
            // Builds the dialog from a looked-up title and only the exception's Message; the stack
            // trace and inner exceptions are not shown.
            Dialogs.dmy(this, LookupStrings.fys(-1053668264), error.Message);
        }
        
        private void ReportSaveError(
                    System.Exception error)
        {
            // Produces the same dialog as ReportLoadError, with the same title key, so load and
            // save failures look identical to the user.
            Dialogs.dmy(this, LookupStrings.fys(-1053668264), error.Message);
        }
        
        private void OpenRecentPose(
                    dorvoVio.MruList.HandPoseMruListEntry entry)
        {
            // Differs from OpenRecentPoseDeferred only in the flag passed to LoadHandPoseEntry:
            // true here, false there.
            this.LoadHandPoseEntry(entry, true);
        }
        
        private void OpenRecentPoseDeferred(
                    dorvoVio.MruList.HandPoseMruListEntry entry)
        {
            this.LoadHandPoseEntry(entry, false);
        }
        
        /// <summary>
        /// Turns the recent-pose list into standalone menu items, each wired to call OnSelected
        /// with its entry.
        /// </summary>
        private sealed class MruMenuBuilder : HandPoseSource
        {
            private readonly RecentList<dorvoVio.MruList.HandPoseMruListEntry> RecentPoses;
            private readonly System.Action<dorvoVio.MruList.HandPoseMruListEntry> OnSelected;
            
            public MruMenuBuilder(
                        RecentList<dorvoVio.MruList.HandPoseMruListEntry> recentPoses, 
                        System.Action<dorvoVio.MruList.HandPoseMruListEntry> onSelected)
            {
                this.RecentPoses = recentPoses;
                this.OnSelected = onSelected;
            }
            
            public System.Collections.Generic.IEnumerable<System.Windows.Controls.MenuItem> CreateMenuItems()
            {
                System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu();
                // The list fills a scratch ContextMenu's item collection and attaches the
                // selection callback to each item it adds.
                this.RecentPoses.bom(menu.Items, this.OnSelected);
                // The array copy is taken before clearing, because Clear would empty the very
                // collection being read; Cast requires every added item to be a MenuItem.
                System.Windows.Controls.MenuItem[] items = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<System.Windows.Controls.MenuItem>(menu.Items));
                // A WPF element can have only one logical parent, so the items are detached from
                // the scratch menu here; this lets the caller add them to another menu.
                menu.Items.Clear();
                return items;
            }
        }
        
        /// <summary>
        /// Holds the owner window and the export dialog together so ResolveTitle can run later as a
        /// callback.
        /// </summary>
        private sealed class ExportCallbackState
        {
            public MainWindow2
            Owner;
            
            public ExportDialog Dialog;
            
            public string ResolveTitle()
            {
                // The dialog is shown against the owner window and yields a nullable result.
                System.Nullable<bool> result = this.Dialog.kkn(this.Owner);
                // Only an explicit true passes; false and null both fall through to return null.
                if ((result.GetValueOrDefault() == true) 
                            && result.HasValue)
                {
                    // The text is read from the dialog only after it has been confirmed.
                    return this.Dialog.kkb();
                }
                return null;
            }
        }
        
        /// <summary>
        /// Captures a file path and its exception so the error dialog can be built later, outside
        /// the code that failed.
        /// </summary>
        private sealed class ErrorReportBuilder
        {
            public MainWindow2
            Owner;
            
            public string FilePath;
            
            public System.Exception Error;
            
            public void BuildErrorReport()
            {
                // The message is prefix + path + suffix, a newline, then the exception message;
                // for example, path "a.prj" and message "denied" put the exception text on its own
                // line under the path line.
                Dialogs.dmy(this.Owner, LookupStrings.fys(-1053684797), string.Concat(new string[] {
                        LookupStrings.fys(-1053684818), 
                        this.FilePath, 
                        LookupStrings.fys(-1053639732), 
                        System.Environment.NewLine, 
                        this.Error.Message}));
            }
        }
        
        /// <summary>
        /// Carries the window and a project path so that both the load call and its failure
        /// callback see the same path.
        /// </summary>
        private sealed class ProjectLoader
        {
            public MainWindow2
            Owner;
            
            public string ProjectPath;
            
            public void LoadProject()
            {
                // The window's video-file locator and this object's failure handler are passed as
                // callbacks; the third argument is passed as null.
                this.Owner.session.cwk(this.ProjectPath, this.Owner.LocateVideoFile, null, HandleLoadFailure);
                // The path is recorded in the recent-projects list right after the load call, even
                // when HandleLoadFailure is later reached.
                RecentProjects.csw(this.ProjectPath);
            }
            
            public void HandleLoadFailure(System.Exception error)
            {
                // Forwards to the window's error reporter with the stored path, so the dialog can
                // name the file that failed.
                this.Owner.ReportErrorAsync(this.ProjectPath, error);
            }
        }
        
        private sealed partial class RadioKeyHandlers
        {
            private readonly MainWindow2
            Owner;
            
            /// <summary>
            /// Outer key is the exact modifier state and inner key is the pressed key; a lookup
            /// hits only when both match exactly.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>>
            Shortcuts;
            
            private static System.Func<object, bool>
            ItemFilter;
            
            private static System.Func<object, System.Windows.Controls.RadioButton>
            RadioButtonSelector;
            
            /// <summary>
            /// Builds the shortcut table once, then hooks the window's tunneling preview key-down
            /// event, so keys are seen before the focused child control gets them.
            /// </summary>
            public RadioKeyHandlers(MainWindow2 owner)
            {
                if ((owner == null))
                {
                    // Fails at construction, because every shortcut dereferences Owner.
                    throw new System.ArgumentNullException(LookupStrings.fys(-1053684849));
                }
                this.Owner = owner;
                this.Shortcuts = this.BuildShortcutTable();
                System.Windows.Input.Keyboard.AddPreviewKeyDownHandler(owner, delegate(object sender, System.Windows.Input.KeyEventArgs e)
                        {
                            // With no session loaded, all keys pass through untouched; most
                            // actions below read session members.
                            if ((this.Owner.session == null))
                            {
                                return;
                            }
                            if ((System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.TextBox))
                            {
                                System.Windows.Controls.TextBox textBox = ((System.Windows.Controls.TextBox)(System.Windows.Input.Keyboard.FocusedElement));
                                // An enabled text box keeps its keys, so typing letters, digits or
                                // Space is not taken as a shortcut; a disabled one does not block
                                // shortcuts.
                                if ((textBox.IsEnabled != false))
                                {
                                    return;
                                }
                            }
                            if ((System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.ComboBox))
                            {
                                System.Windows.Controls.ComboBox comboBox = ((System.Windows.Controls.ComboBox)(System.Windows.Input.Keyboard.FocusedElement));
                                // An editable combo box accepts typed text, so it is exempt like a
                                // text box; a non-editable one still lets shortcuts run.
                                if (((comboBox.IsEnabled != false) 
                                            && (comboBox.IsEditable != false)))
                                {
                                    return;
                                }
                            }
                            System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> keyActions;
                            System.Action<System.Windows.Input.KeyEventArgs> action;
                            // Keyboard.Modifiers is matched as a whole flag value, so Ctrl+S or
                            // Ctrl+Shift+[ find no table and go on routing as usual.
                            if ((this.Shortcuts.TryGetValue(System.Windows.Input.Keyboard.Modifiers, out keyActions) 
                                        && keyActions.TryGetValue(e.Key, out action)))
                            {
                                // Each action decides for itself whether to set Handled; an unset
                                // flag lets the key continue to the focused control.
                                action(e);
                            }
                        });
            }
            
            private System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>>
            BuildShortcutTable()
            {
                System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>> table = new System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>>();
                // Only the no-modifier and Shift-only tables exist; any other modifier state gets
                // no shortcuts.
                table.Add(System.Windows.Input.ModifierKeys.None, BuildPlainShortcuts());
                table.Add(System.Windows.Input.ModifierKeys.Shift, BuildShiftShortcuts());
                return table;
            }
            
            private System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>
            BuildPlainShortcuts()
            {
                // Dictionary.Add throws on a duplicate key, so each key may appear only once in
                // this table.
                System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> shortcuts = new System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>();
                shortcuts.Add(System.Windows.Input.Key.Space, HandleKeyPress);
                shortcuts.Add(
                            System.Windows.Input.Key.OemPeriod, 
                            ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                    {
                                        // Period steps through the owner's next-frame handler,
                                        // reused as if the button had been clicked.
                                        this.Owner.OnNextFrameClick(this, new System.Windows.RoutedEventArgs());
                                        e.Handled = true;
                                    })));
                shortcuts.Add(
                            System.Windows.Input.Key.Oem2, 
                            ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                    {
                                        // Oem2, the slash key on a US layout, runs the owner's
                                        // forward handler.
                                        this.Owner.OnForwardClick(this, new System.Windows.RoutedEventArgs());
                                        e.Handled = true;
                                    })));
                // Comma, with period and slash above, form a row of adjacent playback keys.
                shortcuts.Add(System.Windows.Input.Key.OemComma, ConfirmSelection);
                // M calls the owner's rewind-click handler, whatever the method name suggests.
                shortcuts.Add(System.Windows.Input.Key.M, ActivateBonePicker);
                // S, Q, W and E check view-mode radios A, B, C and D in that order; the method
                // names do not follow that order.
                shortcuts.Add(System.Windows.Input.Key.S, ToggleOptionV);
                shortcuts.Add(System.Windows.Input.Key.Q, ToggleOptionU);
                shortcuts.Add(
                            System.Windows.Input.Key.W, 
                            ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                    {
                                        // A hidden or disabled radio is left alone, but the key is
                                        // still marked handled, so it is consumed either way.
                                        if ((this.Owner.ViewModeRadioC.IsEnabled 
                                                    && (this.Owner.ViewModeRadioC.Visibility == System.Windows.Visibility.Visible)))
                                        {
                                            this.Owner.ViewModeRadioC.IsChecked = true;
                                        }
                                        e.Handled = true;
                                    })));
                shortcuts.Add(System.Windows.Input.Key.E, ToggleOptionE);
                shortcuts.Add(System.Windows.Input.Key.I, SetClipBeginFrame);
                shortcuts.Add(
                            System.Windows.Input.Key.O, 
                            ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                    {
                                        this.Owner.session.Project.fqw().SetEndFrame(this.Owner.session.CurrentFrame);
                                        e.Handled = true;
                                    })));
                shortcuts.Add(
                            System.Windows.Input.Key.Oem4, 
                            ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                    {
                                        // The bracket keys run scene commands only when the
                                        // descriptor check passes; otherwise Handled stays false
                                        // and the key routes on.
                                        if (this.Owner.session.ProjectDescriptor.__n487413c9b5206b606bfae8af())
                                        {
                                            this.Owner.session.Scene.avy();
                                            e.Handled = true;
                                        }
                                    })));
                shortcuts.Add(System.Windows.Input.Key.Oem6, RunSceneCommandD);
                shortcuts.Add(System.Windows.Input.Key.D1, SelectOneKey);
                shortcuts.Add(System.Windows.Input.Key.D2, SelectTwoKey);
                // Digits 3, 4, 5, 8 and 9 pass their own digit as the index to SelectRadioAt; 1,
                // 2, 6 and 7 use named handlers.
                shortcuts.Add(System.Windows.Input.Key.D3, ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                {
                                    SelectRadioAt(e, 3);
                                })));
                shortcuts.Add(System.Windows.Input.Key.D4, ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                {
                                    SelectRadioAt(e, 4);
                                })));
                shortcuts.Add(System.Windows.Input.Key.D5, ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                {
                                    SelectRadioAt(e, 5);
                                })));
                shortcuts.Add(System.Windows.Input.Key.D6, SelectSixKey);
                shortcuts.Add(System.Windows.Input.Key.D7, SelectSevenKey);
                shortcuts.Add(System.Windows.Input.Key.D8, ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                {
                                    SelectRadioAt(e, 8);
                                })));
                shortcuts.Add(System.Windows.Input.Key.D9, ((System.Action<System.Windows.Input.KeyEventArgs>)(delegate(System.Windows.Input.KeyEventArgs e)
                                {
                                    SelectRadioAt(e, 9);
                                })));
                return shortcuts;
            }
            
            private System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>
            BuildShiftShortcuts()
            {
                System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> shortcuts = new System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>();
                // Shift plus the bracket keys maps to a different pair of scene commands than the
                // unshifted brackets: avy/avz without Shift, awc/awb with it.
                shortcuts.Add(System.Windows.Input.Key.Oem4, RunSceneCommandC);
                shortcuts.Add(System.Windows.Input.Key.Oem6, RunSceneCommandB);
                return shortcuts;
            }
            
            private void RunSceneCommandB(System.Windows.Input.KeyEventArgs e)
            {
                // The descriptor gate is the same check the unshifted bracket shortcuts use; the
                // key is consumed only when the command runs.
                if (this.Owner.session.ProjectDescriptor.__n487413c9b5206b606bfae8af())
                {
                    this.Owner.session.Scene.awb();
                    e.Handled = true;
                }
            }
            
            private void RunSceneCommandC(System.Windows.Input.KeyEventArgs e)
            {
                if (this.Owner.session.ProjectDescriptor.__n487413c9b5206b606bfae8af())
                {
                    this.Owner.session.Scene.awc();
                    e.Handled = true;
                }
            }
            
            private void RunSceneCommandD(System.Windows.Input.KeyEventArgs e)
            {
                if (this.Owner.session.ProjectDescriptor.__n487413c9b5206b606bfae8af())
                {
                    this.Owner.session.Scene.avz();
                    e.Handled = true;
                }
            }
            
            private void SetClipBeginFrame(System.Windows.Input.KeyEventArgs e)
            {
                // Uses the session's current frame at the moment of the key press; no range check
                // is made here.
                this.Owner.session.Project.fqw().SetBeginFrame(this.Owner.session.CurrentFrame);
                e.Handled = true;
            }
            
            private void ToggleOptionE(System.Windows.Input.KeyEventArgs e)
            {
                // Setting IsChecked on a grouped WPF radio button unchecks the others in its
                // group, which switches the view mode.
                if ((this.Owner.ViewModeRadioD.IsEnabled 
                            && (this.Owner.ViewModeRadioD.Visibility == System.Windows.Visibility.Visible)))
                {
                    this.Owner.ViewModeRadioD.IsChecked = true;
                }
                e.Handled = true;
            }
            
            private void ToggleOptionU(System.Windows.Input.KeyEventArgs e)
            {
                if ((this.Owner.ViewModeRadioB.IsEnabled 
                            && (this.Owner.ViewModeRadioB.Visibility == System.Windows.Visibility.Visible)))
                {
                    this.Owner.ViewModeRadioB.IsChecked = true;
                }
                e.Handled = true;
            }
            
            private void ToggleOptionV(System.Windows.Input.KeyEventArgs e)
            {
                if ((this.Owner.ViewModeRadioA.IsEnabled 
                            && (this.Owner.ViewModeRadioA.Visibility == System.Windows.Visibility.Visible)))
                {
                    this.Owner.ViewModeRadioA.IsChecked = true;
                }
                e.Handled = true;
            }
            
            private void ActivateBonePicker(System.Windows.Input.KeyEventArgs e)
            {
                // Routed through the owner's click handler with this object as sender, as the
                // other reused button handlers are.
                this.Owner.OnRewindClick(this, new System.Windows.RoutedEventArgs());
                e.Handled = true;
            }
        }
    }
}
