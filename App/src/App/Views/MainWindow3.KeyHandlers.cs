/*
 * Routes keyboard shortcuts in the editor window to playback, frame-region, mode-radio and
 * camera-radio actions. KeyBindings registers one preview key-down handler on the window. The
 * handler looks up a two-level table, first by the exact modifier state and then by key, and runs
 * the action it finds. The other nested classes hold a window reference plus a path or name, and
 * hand that value on to a window or session method. Those fields must be set before any method is
 * called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Linq;
using System.Collections.Generic;

namespace App.Views
{
	internal sealed partial class MainWindow3 : ObservableDialog, IComponentConnector
	{
		private sealed partial class ItemNameUpdater
		{
			/// <summary>
			/// Passes the stored ItemName straight to the owner's editor session, so Owner and its
			/// editorSession must already be set.
			/// </summary>
			public void ApplyItemName()
			{
				this.Owner.editorSession.lkv(this.ItemName);
			}
		}

		/// <summary>
		/// Owns the shortcut table for one window and stays alive through the handler closure that
		/// the constructor attaches to that window.
		/// </summary>
		private sealed class KeyBindings
		{
			public KeyBindings(MainWindow3 page)
			{
				if (page == null)
				{
					// The argument passed comes from the string table and is left as is.
					throw new ArgumentNullException(StringTable.pxg(1110994826));
				}
				this.Window = page;
				// The table is built before the handler is attached, so the handler never sees a
				// null shortcutMap.
				this.shortcutMap = this.BuildShortcutMap();
				Keyboard.AddPreviewKeyDownHandler(page, delegate(object sender, KeyEventArgs args)
				{
					// Every action below uses editorSession without checking it, so this early
					// return is what protects them while no session is loaded.
					if (this.Window.editorSession == null)
					{
						return;
					}
					TextBox textBox;
					// Lets an enabled text box receive typed letters, digits and Space instead of
					// having them run shortcuts such as S or I.
					if (Keyboard.FocusedElement is TextBox && (textBox = (Keyboard.FocusedElement as TextBox)).IsEnabled)
					{
						return;
					}
					ComboBox comboBox;
					// Only editable combo boxes are skipped; a focused read-only combo box still
					// lets shortcuts run.
					if (Keyboard.FocusedElement is ComboBox && (comboBox = (Keyboard.FocusedElement as ComboBox)).IsEnabled && comboBox.IsEditable)
					{
						return;
					}
					Dictionary<Key, Action<KeyEventArgs>> dictionary;
					Action<KeyEventArgs> action;
					// The modifier match is exact. Ctrl+Shift combines into a value that is not a
					// key in the table, so no action runs and the event continues unhandled.
					if (this.shortcutMap.TryGetValue(Keyboard.Modifiers, out dictionary) && dictionary.TryGetValue(args.Key, out action))
					{
						action(args);
					}
				});
			}

			private Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> BuildShortcutMap()
			{
				// Only plain, Shift and Ctrl keys have entries; Alt and any combination of
				// modifiers fall through.
				return new Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>>
				{
					{
						ModifierKeys.None,
						this.BuildNoModifierShortcuts()
					},
					{
						ModifierKeys.Shift,
						this.BuildShiftShortcuts()
					},
					{
						ModifierKeys.Control,
						this.BuildControlShortcuts()
					}
				};
			}

			private Dictionary<Key, Action<KeyEventArgs>> BuildNoModifierShortcuts()
			{
				Dictionary<Key, Action<KeyEventArgs>> dictionary = new Dictionary<Key, Action<KeyEventArgs>>();
				// Holding Space calls aawp once, because auto-repeat events are skipped. Repeats
				// are still marked handled so later handlers do not act on them.
				dictionary.Add(Key.Space, delegate(KeyEventArgs a)
				{
					if (!a.IsRepeat)
					{
						this.Window.aawp(false);
					}
					a.Handled = true;
				});
				dictionary.Add(Key.OemPeriod, new Action<KeyEventArgs>(this.RaiseEventPeriod));
				dictionary.Add(Key.Oem2, new Action<KeyEventArgs>(this.RaiseEventSlash));
				dictionary.Add(Key.OemComma, new Action<KeyEventArgs>(this.RaiseEventComma));
				dictionary.Add(Key.M, new Action<KeyEventArgs>(this.RaiseEventM));
				dictionary.Add(Key.S, new Action<KeyEventArgs>(this.TriggerAction));
				dictionary.Add(Key.Q, new Action<KeyEventArgs>(this.CheckToggleQ));
				dictionary.Add(Key.W, delegate(KeyEventArgs a)
				{
					if (this.Window.thirdModeRadio.IsEnabled && this.Window.thirdModeRadio.Visibility == Visibility.Visible)
					{
						this.Window.thirdModeRadio.IsChecked = new bool?(true);
					}
					a.Handled = true;
				});
				dictionary.Add(Key.E, new Action<KeyEventArgs>(this.CheckToggleE));
				dictionary.Add(Key.I, new Action<KeyEventArgs>(this.SetRegionStart));
				dictionary.Add(Key.O, new Action<KeyEventArgs>(this.SetRegionEnd));
				dictionary.Add(Key.Oem4, new Action<KeyEventArgs>(this.BracketLeft));
				// The event is marked handled only when the project descriptor check passes;
				// otherwise the key keeps routing as if unbound.
				dictionary.Add(Key.Oem6, delegate(KeyEventArgs a)
				{
					if (this.Window.editorSession.ProjectDescriptor.__n4ae911e0b3a98caffd02f6d8())
					{
						this.Window.editorSession.Scene.fmr();
						a.Handled = true;
					}
				});
				dictionary.Add(Key.D1, new Action<KeyEventArgs>(this.SelectRadioOne));
				dictionary.Add(Key.D2, new Action<KeyEventArgs>(this.SelectRadioTwo));
				// Written inline but behaves the same as the named SelectRadio methods, here with
				// digit 3.
				dictionary.Add(Key.D3, delegate(KeyEventArgs a)
				{
					this.SelectRadioByNumber(a, 3);
				});
				dictionary.Add(Key.D4, new Action<KeyEventArgs>(this.SelectRadioFour));
				dictionary.Add(Key.D5, new Action<KeyEventArgs>(this.SelectRadioFive));
				dictionary.Add(Key.D6, new Action<KeyEventArgs>(this.SelectRadioSix));
				dictionary.Add(Key.D7, new Action<KeyEventArgs>(this.SelectRadioSeven));
				dictionary.Add(Key.D8, new Action<KeyEventArgs>(this.SelectRadioEight));
				dictionary.Add(Key.D9, delegate(KeyEventArgs a)
				{
					this.SelectRadioByNumber(a, 9);
				});
				return dictionary;
			}

			private Dictionary<Key, Action<KeyEventArgs>> BuildShiftShortcuts()
			{
				Dictionary<Key, Action<KeyEventArgs>> dictionary = new Dictionary<Key, Action<KeyEventArgs>>();
				// Shift+[ and Shift+] mirror the plain bracket keys but call different Scene
				// methods under the same descriptor check.
				dictionary.Add(Key.Oem4, new Action<KeyEventArgs>(this.ShiftBracketLeft));
				dictionary.Add(Key.Oem6, delegate(KeyEventArgs a)
				{
					if (this.Window.editorSession.ProjectDescriptor.__n4ae911e0b3a98caffd02f6d8())
					{
						this.Window.editorSession.Scene.fmt();
						a.Handled = true;
					}
				});
				return dictionary;
			}

			private Dictionary<Key, Action<KeyEventArgs>> BuildControlShortcuts()
			{
				Dictionary<Key, Action<KeyEventArgs>> dictionary = new Dictionary<Key, Action<KeyEventArgs>>();
				// Same repeat handling as plain Space, differing only in passing true to aawp.
				dictionary.Add(Key.Space, delegate(KeyEventArgs a)
				{
					if (!a.IsRepeat)
					{
						this.Window.aawp(true);
					}
					a.Handled = true;
				});
				return dictionary;
			}

			private void ShiftBracketLeft(KeyEventArgs a)
			{
				if (this.Window.editorSession.ProjectDescriptor.__n4ae911e0b3a98caffd02f6d8())
				{
					this.Window.editorSession.Scene.fmu();
					a.Handled = true;
				}
			}

			private void BracketLeft(KeyEventArgs a)
			{
				if (this.Window.editorSession.ProjectDescriptor.__n4ae911e0b3a98caffd02f6d8())
				{
					this.Window.editorSession.Scene.fmq();
					a.Handled = true;
				}
			}

			private void SetRegionEnd(KeyEventArgs a)
			{
				this.Window.editorSession.Project.RegionOfInterest.SetEndFrame(this.Window.editorSession.CurrentFrame);
				a.Handled = true;
			}

			private void SetRegionStart(KeyEventArgs a)
			{
				this.Window.editorSession.Project.RegionOfInterest.SetBeginFrame(this.Window.editorSession.CurrentFrame);
				a.Handled = true;
			}

			private void CheckToggleE(KeyEventArgs a)
			{
				// The radio is checked only when it is enabled and visible, yet the key is marked
				// handled in either case so it never reaches other controls.
				if (this.Window.fourthModeRadio.IsEnabled && this.Window.fourthModeRadio.Visibility == Visibility.Visible)
				{
					this.Window.fourthModeRadio.IsChecked = new bool?(true);
				}
				a.Handled = true;
			}

			private void CheckToggleQ(KeyEventArgs a)
			{
				if (this.Window.secondModeRadio.IsEnabled && this.Window.secondModeRadio.Visibility == Visibility.Visible)
				{
					this.Window.secondModeRadio.IsChecked = new bool?(true);
				}
				a.Handled = true;
			}

			private void TriggerAction(KeyEventArgs a)
			{
				this.Window.UpdateEnabledToggles();
				a.Handled = true;
			}

			private void RaiseEventM(KeyEventArgs a)
			{
				// The KeyBindings instance is passed as the sender, with fresh event args, to the
				// window's own click-style handler.
				this.Window.PlayRegionOfInterest(this, new RoutedEventArgs());
				a.Handled = true;
			}

			private void RaiseEventComma(KeyEventArgs a)
			{
				this.Window.StepBackFrame(this, new RoutedEventArgs());
				a.Handled = true;
			}

			private void RaiseEventSlash(KeyEventArgs a)
			{
				this.Window.OnSeekToRegion(this, new RoutedEventArgs());
				a.Handled = true;
			}

			private void RaiseEventPeriod(KeyEventArgs a)
			{
				this.Window.OnStepForward(this, new RoutedEventArgs());
				a.Handled = true;
			}

			private void SelectRadioByNumber(KeyEventArgs a, int digit)
			{
				// Holds the digit so the per-item predicate can compare against it.
				RadioIndexMatcher matcher = new RadioIndexMatcher();
				matcher.targetIndex = digit;
				// Creates the type-test delegate once and keeps it in a static field shared by all
				// instances.
				if (isRadioButton == null)
				{
					isRadioButton = new Func<object, bool>(IsRadioButton);
				}
				// Skips toolbar items that are not RadioButtons before the cast, so separators or
				// other controls do not cause a cast failure.
				IEnumerable<RadioButton> source = this.Window.cameraToolBar.Items.Cast<object>().Where(isRadioButton).Select((object o) => (RadioButton)o);
				// Yields null when no button matches. If two buttons carry the same index,
				// SingleOrDefault throws InvalidOperationException.
				RadioButton radioButton = source.Where(new Func<RadioButton, bool>(matcher.MatchesIndex)).SingleOrDefault<RadioButton>();
				// A missing, disabled or hidden button leaves the key unhandled.
				if (radioButton != null && radioButton.IsEnabled && radioButton.Visibility == Visibility.Visible)
				{
					this.Window.OnCameraRadioClicked(radioButton, new RoutedEventArgs());
					a.Handled = true;
				}
			}

			private void SelectRadioOne(KeyEventArgs a)
			{
				this.SelectRadioByNumber(a, 1);
			}

			private void SelectRadioTwo(KeyEventArgs a)
			{
				this.SelectRadioByNumber(a, 2);
			}

			private void SelectRadioFour(KeyEventArgs a)
			{
				this.SelectRadioByNumber(a, 4);
			}

			private void SelectRadioFive(KeyEventArgs a)
			{
				this.SelectRadioByNumber(a, 5);
			}

			private void SelectRadioSix(KeyEventArgs a)
			{
				this.SelectRadioByNumber(a, 6);
			}

			private void SelectRadioSeven(KeyEventArgs a)
			{
				this.SelectRadioByNumber(a, 7);
			}

			private void SelectRadioEight(KeyEventArgs a)
			{
				this.SelectRadioByNumber(a, 8);
			}

			private static bool IsRadioButton(object o)
			{
				return o is RadioButton;
			}

			private readonly MainWindow3 Window;

			/// <summary>
			/// Keyed by modifier state, then by key; built once in the constructor and never
			/// changed after.
			/// </summary>
			private readonly Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> shortcutMap;

			private static Func<object, bool> isRadioButton;

			private static Func<object, RadioButton> toRadioButton;

			internal sealed class RadioIndexMatcher
			{
				/// <summary>
				/// DataContext must hold a boxed int that serves as a zero-based index. For
				/// example, DataContext 2 gives 2 + 1 = 3, which matches when the 3 key is pressed.
				/// </summary>
				public bool MatchesIndex(RadioButton dataContextRB)
				{
					return (int)dataContextRB.DataContext + 1 == this.targetIndex;
				}

				public int targetIndex;
			}
		}

		private sealed class LoadRequest
		{
			/// <summary>
			/// The task is handed to the session, then qra is called with the same path, and only
			/// then does the calling thread block until the task's wait handle is signaled.
			/// </summary>
			public void SaveAndWait()
			{
				ConversionTask task = new ConversionTask(this.Window, this.ProjectPath);
				this.Window.editorSession.llb(this.ProjectPath, task);
				ProjectLoader.qra(this.ProjectPath);
				task.GetWaitHandle().WaitOne();
			}

			public MainWindow3 Window;

			public string ProjectPath;
		}

		private sealed partial class TimelineCommands
		{
			/// <summary>
			/// Each method here forwards ProjectPath to a single window or member method, so Window
			/// and ProjectPath must be assigned first.
			/// </summary>
			public void ActivateItem()
			{
				this.Window.OpenProjectWithProgress(this.ProjectPath);
			}

			public void SelectItem()
			{
				this.Window.LoadProject(this.ProjectPath);
			}

			public void ApplyItemSetting()
			{
				this.Window.aary.LoadTargetCharacter(this.ProjectPath, null);
			}

			public void MoveItemUp()
			{
				this.Window.WriteToOutputPanel(this.ProjectPath);
			}

			public void MoveItemDown()
			{
				this.Window.ShowInScenePanel(this.ProjectPath);
			}

			public void DuplicateItem()
			{
				this.Window.WriteToLogPanel(this.ProjectPath);
			}

			public MainWindow3 Window;

			public string ProjectPath;
		}
	}
}
