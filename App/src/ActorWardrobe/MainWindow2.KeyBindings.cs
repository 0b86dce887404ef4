/*
 * Maps keyboard shortcuts to actions on the enclosing window and its motion-capture context. Three
 * builders each produce a table from key to handler, one table per modifier state. DispatchKeyDown
 * picks the table for the current modifiers, looks up the pressed key and runs its handler.
 * Handlers work through adum: they drive the scene, set the region of interest, and pick mode
 * radio buttons. A handler sets Handled when it acts, so that press stops routing.
 * WaitHandleSource holds a manual-reset event that starts unsignalled and hands it out as a
 * WaitHandle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using evveTix.MotionCapture;
namespace ActorWardrobe
{
	internal sealed partial class MainWindow2 : BaseWindow, System.Windows.Markup.IComponentConnector
	{
		private sealed partial class KeyBindingHandler
		{
			/// <summary>
			/// Builds the table used when no modifier is held. Dictionary.Add throws on a duplicate
			/// key, so each key can appear only once here.
			/// </summary>
			private Dictionary<Key, Action<KeyEventArgs>> BuildPlainBindings()
			{
				var dictionary = new Dictionary<Key, Action<KeyEventArgs>>();
				// Plain Space calls ApplyPlaybackState(false). Alt+Space in BuildAltBindings
				// passes true.
				dictionary.Add(Key.Space, OnAltKeyUp);
				dictionary.Add(Key.OemPeriod, RunActionG);
				dictionary.Add(Key.OemQuestion, RunActionF);
				dictionary.Add(Key.OemComma, RunActionE);
				dictionary.Add(Key.M, RunActionM);
				dictionary.Add(Key.S, SaveProject);
				dictionary.Add(Key.Q, SelectThirdOption);
				dictionary.Add(Key.W, SelectSecondOption);
				dictionary.Add(Key.E, SelectFirstOption);
				dictionary.Add(Key.I, SetRegionStart);
				dictionary.Add(Key.O, SetRegionEnd);
				dictionary.Add(Key.Oem4, PauseScene);
				dictionary.Add(Key.Oem6, ClearScene);
				// Digits 1–9 all go through SelectRadioOption with the digit as the option number.
				dictionary.Add(Key.D1, delegate(KeyEventArgs a)
				{
					SelectRadioOption(a, 1);
				});
				dictionary.Add(Key.D2, delegate(KeyEventArgs a)
				{
					SelectRadioOption(a, 2);
				});
				dictionary.Add(Key.D3, delegate(KeyEventArgs a)
				{
					SelectRadioOption(a, 3);
				});
				dictionary.Add(Key.D4, SelectOptionFour);
				dictionary.Add(Key.D5, SelectOptionFive);
				dictionary.Add(Key.D6, SelectOptionSix);
				dictionary.Add(Key.D7, SelectOptionSeven);
				dictionary.Add(Key.D8, SelectOptionEight);
				dictionary.Add(Key.D9, SelectOptionNine);
				return dictionary;
			}

			/// <summary>
			/// Shift changes the two bracket keys from pause and clear to start and stop.
			/// </summary>
			private Dictionary<Key, Action<KeyEventArgs>> BuildShiftBindings()
			{
				var dictionary = new Dictionary<Key, Action<KeyEventArgs>>();
				dictionary.Add(Key.Oem4, StartScene);
				dictionary.Add(Key.Oem6, StopScene);
				return dictionary;
			}

			private Dictionary<Key, Action<KeyEventArgs>> BuildAltBindings()
			{
				var dictionary = new Dictionary<Key, Action<KeyEventArgs>>();
				dictionary.Add(Key.Space, OnAltKeyDown);
				return dictionary;
			}

			/// <summary>
			/// Does nothing until adum.mocapContext exists, so every handler below can use it
			/// without a null check.
			/// </summary>
			private void DispatchKeyDown(object a, KeyEventArgs c)
			{
				if (adum.mocapContext == null)
				{
					return;
				}
				// Skips shortcuts while an enabled TextBox or an enabled editable ComboBox has
				// focus, so typed characters reach the control.
				if (Keyboard.FocusedElement is TextBox && ((TextBox)Keyboard.FocusedElement).IsEnabled)
				{
					return;
				}
				if (Keyboard.FocusedElement is ComboBox)
				{
					ComboBox comboBox = (ComboBox)Keyboard.FocusedElement;
					if (comboBox.IsEnabled && comboBox.IsEditable)
					{
						return;
					}
				}
				Dictionary<Key, Action<KeyEventArgs>> value;
				Action<KeyEventArgs> value2;
				// The modifier lookup must match exactly, so Ctrl+Shift finds no table even though
				// Shift has one. When Alt is held, WPF reports Key.System and puts the real key in
				// SystemKey, which is why SystemKey is used for the lookup then.
				if (adun.TryGetValue(Keyboard.Modifiers, out value) && value.TryGetValue((c.Key == Key.System) ? c.SystemKey : c.Key, out value2))
				{
					value2(c);
				}
			}

			private void StopScene(KeyEventArgs a)
			{
				// If the scene is not ready, Handled stays false and the key keeps routing.
				if (adum.mocapContext.ProjectDescriptor.IsSceneReady())
				{
					adum.mocapContext.Scene.Stop();
					a.Handled = true;
				}
			}

			private void StartScene(KeyEventArgs a)
			{
				if (adum.mocapContext.ProjectDescriptor.IsSceneReady())
				{
					adum.mocapContext.Scene.Start();
					a.Handled = true;
				}
			}

			private void ClearScene(KeyEventArgs a)
			{
				if (adum.mocapContext.ProjectDescriptor.IsSceneReady())
				{
					adum.mocapContext.Scene.Clear();
					a.Handled = true;
				}
			}

			private void PauseScene(KeyEventArgs a)
			{
				if (adum.mocapContext.ProjectDescriptor.IsSceneReady())
				{
					adum.mocapContext.Scene.Pause();
					a.Handled = true;
				}
			}

			/// <summary>
			/// Always marks the key handled, setting the region's end frame to the context's
			/// current frame.
			/// </summary>
			private void SetRegionEnd(KeyEventArgs a)
			{
				adum.mocapContext.Project.RegionOfInterest.SetEndFrame(adum.mocapContext.CurrentFrame);
				a.Handled = true;
			}

			private void SetRegionStart(KeyEventArgs a)
			{
				adum.mocapContext.Project.RegionOfInterest.SetBeginFrame(adum.mocapContext.CurrentFrame);
				a.Handled = true;
			}

			private void SelectFirstOption(KeyEventArgs a)
			{
				// The E key checks ModeRadioButton3, W checks ModeRadioButton2, and Q checks
				// ModeRadioButton1. A disabled or hidden button is not checked, but the key is
				// still consumed.
				if (adum.ModeRadioButton3.IsEnabled && adum.ModeRadioButton3.Visibility == Visibility.Visible)
				{
					adum.ModeRadioButton3.IsChecked = true;
				}
				a.Handled = true;
			}

			private void SelectSecondOption(KeyEventArgs a)
			{
				if (adum.ModeRadioButton2.IsEnabled && adum.ModeRadioButton2.Visibility == Visibility.Visible)
				{
					adum.ModeRadioButton2.IsChecked = true;
				}
				a.Handled = true;
			}

			private void SelectThirdOption(KeyEventArgs a)
			{
				if (adum.ModeRadioButton1.IsEnabled && adum.ModeRadioButton1.Visibility == Visibility.Visible)
				{
					adum.ModeRadioButton1.IsChecked = true;
				}
				a.Handled = true;
			}

			private void SaveProject(KeyEventArgs a)
			{
				adum.SaveCurrentProject();
				a.Handled = true;
			}

			private void RunActionM(KeyEventArgs a)
			{
				adum.OnActionMClick(this, new RoutedEventArgs());
				a.Handled = true;
			}

			private void RunActionE(KeyEventArgs a)
			{
				adum.OnActionEClick(this, new RoutedEventArgs());
				a.Handled = true;
			}

			private void RunActionF(KeyEventArgs a)
			{
				adum.OnActionFClick(this, new RoutedEventArgs());
				a.Handled = true;
			}

			private void RunActionG(KeyEventArgs a)
			{
				adum.OnActionGClick(this, new RoutedEventArgs());
				a.Handled = true;
			}

			private void OnAltKeyUp(KeyEventArgs a)
			{
				// Auto-repeat events are ignored, so holding the key applies the state only once,
				// yet every repeat is still consumed.
				if (!a.IsRepeat)
				{
					adum.ApplyPlaybackState(false);
				}
				a.Handled = true;
			}

			private void OnAltKeyDown(KeyEventArgs a)
			{
				if (!a.IsRepeat)
				{
					adum.ApplyPlaybackState(true);
				}
				a.Handled = true;
			}

			private void SelectRadioOption(KeyEventArgs a, int c)
			{
				// Finds the toolbar RadioButton whose DataContext plus one equals c, so key 3
				// selects the button with DataContext 2. The cast throws unless DataContext holds
				// a boxed int. SingleOrDefault throws if two buttons match.
				RadioButton radioButton = (from item in adum.modeToolBar.Items.Cast<object>()
					where item is RadioButton
					select (RadioButton)item into button
					where ((int)button.DataContext + 1) == c
					select button).SingleOrDefault();
				// With no match, or a disabled or hidden button, Handled stays false.
				if (radioButton != null && radioButton.IsEnabled && radioButton.Visibility == Visibility.Visible)
				{
					adum.OnModeButtonClick(radioButton, new RoutedEventArgs());
					a.Handled = true;
				}
			}

			private void SelectOptionFour(KeyEventArgs a)
			{
				SelectRadioOption(a, 4);
			}

			private void SelectOptionFive(KeyEventArgs a)
			{
				SelectRadioOption(a, 5);
			}

			private void SelectOptionSix(KeyEventArgs a)
			{
				SelectRadioOption(a, 6);
			}

			private void SelectOptionSeven(KeyEventArgs a)
			{
				SelectRadioOption(a, 7);
			}

			private void SelectOptionEight(KeyEventArgs a)
			{
				SelectRadioOption(a, 8);
			}

			private void SelectOptionNine(KeyEventArgs a)
			{
				SelectRadioOption(a, 9);
			}
		}

		private sealed partial class WaitHandleSource : MocapContext.CharacterReference
		{
			private readonly MainWindow2 editor;

			private readonly string label;

			/// <summary>
			/// Starts unsignalled, so anything waiting on GetWaitHandle blocks until the event is
			/// set.
			/// </summary>
			private readonly System.Threading.ManualResetEvent doneEvent = new System.Threading.ManualResetEvent(initialState: false);

			public WaitHandleSource(MainWindow2 a, string c)
			{
				editor = a;
				label = c;
			}

			/// <summary>
			/// Returns the same event instance on each call.
			/// </summary>
			public System.Threading.WaitHandle GetWaitHandle()
			{
				return doneEvent;
			}
		}
	}
}
