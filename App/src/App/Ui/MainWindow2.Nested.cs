/*
 * Small nested helpers for MainWindow2, each of which keeps state or routes work back into the
 * owning window. RadioKeyHandlers turns key presses into owner calls: a previous-frame step, a
 * playback toggle, or choosing a toolbar radio button by number. ItemActions, ExtensionMatcher and
 * TextSaveActions each hold captured values in fields, so that their parameterless or
 * single-argument methods can later forward those values to the owner or test them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Ui
{
    public sealed partial class MainWindow2 : Window
    {
        private sealed partial class RadioKeyHandlers
        {
            private void ConfirmSelection(KeyEventArgs e)
            {
                // The key is marked handled after the owner call, so routing stops here.
                Owner.OnPreviousFrameClick(this, new RoutedEventArgs());
                e.Handled = true;
            }

            private void HandleKeyPress(KeyEventArgs e)
            {
                // Auto-repeat events from a held key are skipped, so holding the key toggles
                // playback once, yet each repeat is still marked handled.
                if (e.IsRepeat == false)
                {
                    Owner.TogglePlayback();
                }

                e.Handled = true;
            }

            private void SelectOneKey(KeyEventArgs e)
            {
                SelectRadioAt(e, 1);
            }

            private void SelectTwoKey(KeyEventArgs e)
            {
                SelectRadioAt(e, 2);
            }

            private void SelectSixKey(KeyEventArgs e)
            {
                SelectRadioAt(e, 6);
            }

            private void SelectSevenKey(KeyEventArgs e)
            {
                SelectRadioAt(e, 7);
            }

            /// <summary>
            /// Picks the toolbar radio button whose integer DataContext is one less than the
            /// requested number. For example, 6 matches DataContext 5. The cast throws if a radio
            /// button's DataContext is not an int, and SingleOrDefault throws if two buttons match.
            /// </summary>
            private void SelectRadioAt(KeyEventArgs e, int resolution)
            {
                var radioButtons = Owner.MainToolBar.Items.Cast<object>().Where(i => i is RadioButton).Select(t => (RadioButton)t);
                var rb = radioButtons.SingleOrDefault(q => (int)q.DataContext + 1 == resolution);
                if (rb == null)
                    return;
                // A disabled or hidden button leaves the event unhandled, so it keeps routing as
                // if no button had matched.
                if (rb.IsEnabled && rb.Visibility == Visibility.Visible)
                {
                    Owner.OnCameraSelected(rb, new RoutedEventArgs());
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Pairs the owner with one item name, so that each method acts as a parameterless callback
        /// sending that same name to a different loader on the owner.
        /// </summary>
        private sealed class ItemActions
        {
            public MainWindow2 owner;
            public string itemName;

            public void RunFirstAction()
            {
                owner.QueueLoadProject(itemName);
            }

            public void RunSecondAction()
            {
                owner.LoadProject(itemName);
            }

            public void RunThirdAction()
            {
                owner.LoadCharacter(itemName, null);
            }

            public void RunFourthAction()
            {
                owner.LoadFileIntoPanel(itemName);
            }

            public void RunFifthAction()
            {
                owner.LoadActorFromFile(itemName);
            }

            public void RunSixthAction()
            {
                owner.LoadFileWithErrorHandling(itemName);
            }

            public void RunSeventhAction()
            {
                owner.OpenProjectFile2(itemName);
            }

            public void RunEighthAction()
            {
                owner.LoadPoseFile(itemName);
            }
        }

        private sealed class ExtensionMatcher
        {
            /// <summary>
            /// EndsWith is called on this field, so it must be set before TextEndsWith runs.
            /// </summary>
            public string text;

            public bool TextEndsWith(string extension)
            {
                // The match ignores case and culture, so ".XML" and ".xml" count as the same
                // extension.
                return text.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Keeps the text and owner, so SaveText can later pass the text to the owner session's cwc
        /// member.
        /// </summary>
        private sealed class TextSaveActions
        {
            public string text;
            public MainWindow2 owner;

            public void SaveText()
            {
                owner.session.cwc(text);
            }
        }
    }
}
