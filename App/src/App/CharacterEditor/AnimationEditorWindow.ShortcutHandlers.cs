/*
 * Routes keyboard shortcuts in the animation editor window to actions on its open document, its
 * toolbar controls and playback, and reacts when an export finishes. BuildBindings builds one
 * key-to-handler table per modifier state. OnPreviewKeyDown picks the table for the exact
 * modifiers held, looks up the pressed key and calls its handler. Handlers act through Owner, and
 * most set e.Handled so the key is not routed further. ExportContext keeps the window, a file path
 * and a cached refresh delegate so that a successful export can queue a context menu for that
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.CharacterEditor;

namespace App.CharacterEditor
{
    internal sealed partial class AnimationEditorWindow : StudioWindowBase, System.Windows.Markup.IComponentConnector
    {
        private sealed partial class ShortcutHandlers
        {
            /// <summary>
            /// Builds the outer table keyed by modifier state; only these three states get a table,
            /// so Alt or combined modifiers such as Ctrl+Shift find nothing and the key passes
            /// through untouched.
            /// </summary>
            private Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> BuildBindings()
            {
                Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> dictionary = new Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>>();
                dictionary.Add(ModifierKeys.None, CreatePlainKeyBindings());
                // With Shift held, the Oem4 and Oem6 keys add and remove scene items.
                dictionary.Add(ModifierKeys.Shift, CreateCtrlKeyBindings());
                // With Control held, Space starts the playback shortcut with true.
                dictionary.Add(ModifierKeys.Control, CreateShiftKeyBindings());
                return dictionary;
            }

            /// <summary>
            /// Handlers for keys pressed with no modifier. Dictionary.Add throws on a duplicate
            /// key, so each key can appear only once per table.
            /// </summary>
            private Dictionary<Key, Action<KeyEventArgs>> CreatePlainKeyBindings()
            {
                Dictionary<Key, Action<KeyEventArgs>> dictionary2 = new Dictionary<Key, Action<KeyEventArgs>>();
                dictionary2.Add(Key.Space, HandleKeyUpPlayback);
                dictionary2.Add(Key.OemPeriod, ClickTertiaryButton);
                dictionary2.Add(Key.OemQuestion, ClickSecondaryButton);
                dictionary2.Add(Key.OemComma, ClickPrimaryButton);
                // Passes this handler object, not the window, as the sender.
                dictionary2.Add(Key.M, delegate(KeyEventArgs e)
                {
                    Owner.OnMShortcutClick(this, new RoutedEventArgs());
                    e.Handled = true;
                });
                dictionary2.Add(Key.S, SaveProject);
                dictionary2.Add(Key.Q, ToggleOptionQ);
                dictionary2.Add(Key.W, ToggleOptionW);
                dictionary2.Add(Key.E, ToggleOptionE);
                dictionary2.Add(Key.I, SetBeginFrameToCurrent);
                dictionary2.Add(Key.O, SetEndFrameToCurrent);
                dictionary2.Add(Key.Oem4, MoveSceneItemDown);
                dictionary2.Add(Key.Oem6, MoveSceneItemUp);
                dictionary2.Add(Key.D1, SelectOption1);
                // Digit keys 1 to 9 each select the toolbar mode whose index matches the digit.
                // Some digits go through a lambda and some through a named wrapper, but every one
                // calls SelectRadioButtonByIndex.
                dictionary2.Add(Key.D2, (KeyEventArgs e) => SelectRadioButtonByIndex(e, 2));
                dictionary2.Add(Key.D3, (KeyEventArgs e) => SelectRadioButtonByIndex(e, 3));
                dictionary2.Add(Key.D4, SelectOption4);
                dictionary2.Add(Key.D5, SelectOption5);
                dictionary2.Add(Key.D6, (KeyEventArgs e) => SelectRadioButtonByIndex(e, 6));
                dictionary2.Add(Key.D7, SelectOption7);
                dictionary2.Add(Key.D8, SelectOption8);
                dictionary2.Add(Key.D9, (KeyEventArgs e) => SelectRadioButtonByIndex(e, 9));
                return dictionary2;
            }

            private Dictionary<Key, Action<KeyEventArgs>> CreateCtrlKeyBindings()
            {
                Dictionary<Key, Action<KeyEventArgs>> dictionary3 = new Dictionary<Key, Action<KeyEventArgs>>();
                dictionary3.Add(Key.Oem4, AddSceneItem);
                dictionary3.Add(Key.Oem6, RemoveSceneItem);
                return dictionary3;
            }

            private Dictionary<Key, Action<KeyEventArgs>> CreateShiftKeyBindings()
            {
                Dictionary<Key, Action<KeyEventArgs>> dictionary4 = new Dictionary<Key, Action<KeyEventArgs>>();
                dictionary4.Add(Key.Space, HandleKeyDownPlayback);
                return dictionary4;
            }

            /// <summary>
            /// Preview handler, so it sees the key before the focused control does.
            /// </summary>
            private void OnPreviewKeyDown(object sender, KeyEventArgs e)
            {
                // With no document loaded, no shortcut runs, because every document handler
                // dereferences Owner.document.
                if (Owner.document == null)
                {
                    return;
                }

                // An enabled text box or editable combo box keeps its keys, so typing letters,
                // digits or a space is not taken over by shortcuts.
                if (Keyboard.FocusedElement is TextBox txtBox && txtBox.IsEnabled)
                {
                    return;
                }

                if (Keyboard.FocusedElement is ComboBox cbBox && cbBox.IsEnabled && cbBox.IsEditable)
                {
                    return;
                }

                Dictionary<Key, Action<KeyEventArgs>> bindings;
                Action<KeyEventArgs> handler;
                // Keyboard.Modifiers must match a table key exactly. For example, Shift+Oem4 finds
                // the Shift table and runs AddSceneItem. A key with no entry leaves e unhandled.
                if (KeyBindings.TryGetValue(Keyboard.Modifiers, out bindings) && bindings.TryGetValue(e.Key, out handler))
                {
                    handler(e);
                }
            }

            private void RemoveSceneItem(KeyEventArgs e)
            {
                // Without a scene the event is left unhandled, so the key keeps routing. The three
                // scene handlers below follow the same pattern.
                if (Owner.document.ProjectDescriptor.HasScene())
                {
                    Owner.document.Scene.RemoveItem();
                    e.Handled = true;
                }
            }

            private void AddSceneItem(KeyEventArgs e)
            {
                if (Owner.document.ProjectDescriptor.HasScene())
                {
                    Owner.document.Scene.AddItem();
                    e.Handled = true;
                }
            }

            private void MoveSceneItemUp(KeyEventArgs e)
            {
                if (Owner.document.ProjectDescriptor.HasScene())
                {
                    Owner.document.Scene.MoveItemUp();
                    e.Handled = true;
                }
            }

            private void MoveSceneItemDown(KeyEventArgs e)
            {
                if (Owner.document.ProjectDescriptor.HasScene())
                {
                    Owner.document.Scene.MoveItemDown();
                    e.Handled = true;
                }
            }

            private void SetEndFrameToCurrent(KeyEventArgs e)
            {
                Owner.document.Project.RegionOfInterest.SetEndFrame(Owner.document.CurrentFrame);
                e.Handled = true;
            }

            private void SetBeginFrameToCurrent(KeyEventArgs e)
            {
                Owner.document.Project.RegionOfInterest.SetBeginFrame(Owner.document.CurrentFrame);
                e.Handled = true;
            }

            /// <summary>
            /// Only ever sets the option to checked and never unchecks it. The key is marked
            /// handled even when the button is disabled or hidden, so it is swallowed either way.
            /// </summary>
            private void ToggleOptionE(KeyEventArgs e)
            {
                if (Owner.OptionEButton.IsEnabled && Owner.OptionEButton.Visibility == Visibility.Visible)
                {
                    Owner.OptionEButton.IsChecked = true;
                }

                e.Handled = true;
            }

            private void ToggleOptionW(KeyEventArgs e)
            {
                if (Owner.OptionWButton.IsEnabled && Owner.OptionWButton.Visibility == Visibility.Visible)
                {
                    Owner.OptionWButton.IsChecked = true;
                }

                e.Handled = true;
            }

            private void ToggleOptionQ(KeyEventArgs e)
            {
                if (Owner.OptionQButton.IsEnabled && Owner.OptionQButton.Visibility == Visibility.Visible)
                {
                    Owner.OptionQButton.IsChecked = true;
                }

                e.Handled = true;
            }

            private void SaveProject(KeyEventArgs e)
            {
                Owner.SaveProject();
                e.Handled = true;
            }

            private void ClickPrimaryButton(KeyEventArgs e)
            {
                Owner.OnPrimaryButtonClick(this, new RoutedEventArgs());
                e.Handled = true;
            }

            private void ClickSecondaryButton(KeyEventArgs e)
            {
                Owner.OnSecondaryButtonClick(this, new RoutedEventArgs());
                e.Handled = true;
            }

            private void ClickTertiaryButton(KeyEventArgs e)
            {
                Owner.OnTertiaryButtonClick(this, new RoutedEventArgs());
                e.Handled = true;
            }

            /// <summary>
            /// Auto-repeat events from a held key are ignored, so one press fires the playback
            /// shortcut once, while every repeat is still marked handled.
            /// </summary>
            private void HandleKeyUpPlayback(KeyEventArgs e)
            {
                if (!e.IsRepeat)
                {
                    Owner.HandlePlaybackShortcut(false);
                }

                e.Handled = true;
            }

            private void HandleKeyDownPlayback(KeyEventArgs e)
            {
                if (!e.IsRepeat)
                {
                    Owner.HandlePlaybackShortcut(true);
                }

                e.Handled = true;
            }

            /// <summary>
            /// The index is 1-based while each button's DataContext is 0-based. For example, key 3
            /// gives index 3, which matches the button whose DataContext is 2.
            /// </summary>
            private void SelectRadioButtonByIndex(KeyEventArgs e, int index)
            {
                // Every RadioButton on the secondary toolbar must hold a boxed int as its
                // DataContext, or the cast throws. The values must also be distinct, or
                // SingleOrDefault throws when two of them match.
                RadioButton radioButton = Owner.SecondaryToolBar.Items.Cast<object>()
                    .Where(item => item is RadioButton)
                    .Select(item => (RadioButton)item)
                    .Where(item => (int)item.DataContext + 1 == index)
                    .SingleOrDefault();
                // If no button matches, or the match is disabled or hidden, the event stays
                // unhandled.
                if (radioButton != null && radioButton.IsEnabled && radioButton.Visibility == Visibility.Visible)
                {
                    // The selected radio button itself is passed as the sender, so the owner's
                    // handler can read which mode was chosen.
                    Owner.OnModeRadioButtonClick(radioButton, new RoutedEventArgs());
                    e.Handled = true;
                }
            }

            private void SelectOption1(KeyEventArgs e)
            {
                SelectRadioButtonByIndex(e, 1);
            }

            private void SelectOption4(KeyEventArgs e)
            {
                SelectRadioButtonByIndex(e, 4);
            }

            private void SelectOption5(KeyEventArgs e)
            {
                SelectRadioButtonByIndex(e, 5);
            }

            private void SelectOption7(KeyEventArgs e)
            {
                SelectRadioButtonByIndex(e, 7);
            }

            private void SelectOption8(KeyEventArgs e)
            {
                SelectRadioButtonByIndex(e, 8);
            }
        }

        /// <summary>
        /// Holds the state that an export's completion callback needs. The window and filePath
        /// fields must be set before OnCompleted runs.
        /// </summary>
        private sealed class ExportContext
        {
            public AnimationEditorWindow window;

            public string filePath;

            public Action refreshAction;

            internal void OnCompleted(bool succeeded)
            {
                // The window is told the export is over whether or not it succeeded.
                window.OnExportFinished();
                if (succeeded)
                {
                    System.Windows.Threading.Dispatcher dispatcher = window.Dispatcher;
                    Action refresh = refreshAction;
                    // The refresh delegate is created on first success and stored, so later calls
                    // reuse the same instance.
                    if (refresh == null)
                    {
                        refresh = new Action(RefreshPage);
                        refreshAction = refresh;
                    }

                    // BeginInvoke queues the refresh on the window's dispatcher instead of running
                    // it here, so it runs after this call has returned.
                    dispatcher.BeginInvoke((Delegate)refresh);
                }
            }

            /// <summary>
            /// Opens the window's file context menu for the exported file path.
            /// </summary>
            internal void RefreshPage()
            {
                window.ShowFileContextMenu(filePath);
            }
        }
    }
}
