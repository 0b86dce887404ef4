/*
 * Maps keyboard shortcuts to playback, frame stepping, region-of-interest marking, toggle and
 * camera selection on the owning window (reached through acia). Three builders each return a
 * key-to-action table. OnPreviewKeyDown picks a table from acib by the current modifier keys, then
 * the action by key. Each action sets Handled only when it wants the key consumed.
 * WaitHandleProvider exposes a manual-reset event that starts unsignaled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.CameraControls
{
	internal sealed partial class MainWindow
	{
		sealed partial class ShortcutHandler
		{
			/// <summary>
			/// Dictionary.Add throws on a duplicate key, so each key may appear only once per
			/// table. The same key may still appear in the other tables, as Oem4 and Oem6 do.
			/// </summary>
			Dictionary<Key, Action<KeyEventArgs>> BuildPrimaryShortcuts()
			{
				Dictionary<Key, Action<KeyEventArgs>> list = new Dictionary<Key, Action<KeyEventArgs>>();
				list.Add(Key.Space, (_p0) => OnPlaybackKeyUp(_p0));
				list.Add(Key.OemPeriod, (_p0) => ApplyFourthCommand(_p0));
				list.Add(Key.OemQuestion, (_p0) => SelectNextItem(_p0));
				list.Add(Key.OemComma, (_p0) => SelectPreviousItem(_p0));
				list.Add(Key.M, (a) => { acia.SeekToRegionStart(this, new RoutedEventArgs()); a.Handled = true; });
				list.Add(Key.S, (_p0) => ResetTimeline(_p0));
				list.Add(Key.Q, (_p0) => EnableThirdToggle(_p0));
				list.Add(Key.W, (_p0) => EnableSecondToggle(_p0));
				list.Add(Key.E, (_p0) => EnableFirstToggle(_p0));
				list.Add(Key.I, (_p0) => SetRegionBegin(_p0));
				list.Add(Key.O, (_p0) => SetRegionEnd(_p0));
				list.Add(Key.Oem4, (_p0) => RunSceneThree(_p0));
				// Unlike the RunScene methods, this is inline, but it keeps the same rule: when
				// the predicate is false, Handled stays unset and the key continues routing.
				list.Add(Key.Oem6, (a) => { if (acia.mocapContext.ProjectDescriptor.__na431c82543fbd77d89a31782()) { acia.mocapContext.Scene.abkj(); a.Handled = true; } });
				list.Add(Key.D1, (a) => SelectRadioByIndex(a, 1));
				list.Add(Key.D2, (a) => SelectRadioByIndex(a, 2));
				list.Add(Key.D3, (_p0) => SelectRadioThree(_p0));
				list.Add(Key.D4, (_p0) => SelectRadioFour(_p0));
				list.Add(Key.D5, (_p0) => SelectRadioFive(_p0));
				list.Add(Key.D6, (_p0) => SelectRadioSix(_p0));
				list.Add(Key.D7, (_p0) => SelectRadioSeven(_p0));
				list.Add(Key.D8, (a) => SelectRadioByIndex(a, 8));
				list.Add(Key.D9, (_p0) => SelectRadioNine(_p0));
				return list;
			}
			Dictionary<Key, Action<KeyEventArgs>> BuildExtraShortcuts()
			{
				Dictionary<Key, Action<KeyEventArgs>> list = new Dictionary<Key, Action<KeyEventArgs>>();
				list.Add(Key.Oem4, (_p0) => RunSceneTwo(_p0));
				list.Add(Key.Oem6, (_p0) => RunSceneOne(_p0));
				return list;
			}
			/// <summary>
			/// Holds only Space, bound to the handler that passes true to TogglePlayback, where the
			/// primary table's Space passes false.
			/// </summary>
			Dictionary<Key, Action<KeyEventArgs>> BuildRepeatShortcuts()
			{
				Dictionary<Key, Action<KeyEventArgs>> list = new Dictionary<Key, Action<KeyEventArgs>>();
				list.Add(Key.Space, (_p0) => OnPlaybackKeyDown(_p0));
				return list;
			}
			/// <summary>
			/// Runs in the preview (tunnelling) phase, so shortcuts are seen before focused
			/// controls handle the key.
			/// </summary>
			void OnPreviewKeyDown(object sender, KeyEventArgs e)
			{
				// No context means nothing to act on, and every action below dereferences
				// mocapContext.
				if (acia.mocapContext == null)
					return;

				// Skips shortcuts while an enabled text box or editable combo box has focus, so
				// letters, digits and Space reach it as typed text.
				if (Keyboard.FocusedElement is TextBox && ((TextBox)Keyboard.FocusedElement).IsEnabled)
					return;

				if (Keyboard.FocusedElement is ComboBox) {
					var cb = ((ComboBox)Keyboard.FocusedElement);
					if (cb.IsEnabled && cb.IsEditable)
						return;
				}
				Dictionary<Key, Action<KeyEventArgs>> dict;
				Action<KeyEventArgs> act;
				// Both lookups must succeed. A modifier combination without a table, or a key
				// without an entry, leaves the event untouched.
				if (acib.TryGetValue(Keyboard.Modifiers, out dict) && dict.TryGetValue(e.Key, out act))
					act(e);
			}
			void RunSceneOne(KeyEventArgs a)
			{
				if (!acia.mocapContext.ProjectDescriptor.__na431c82543fbd77d89a31782())
					return;
				acia.mocapContext.Scene.abkl();
				a.Handled = true;
			}
			void RunSceneTwo(KeyEventArgs a)
			{
				if (!acia.mocapContext.ProjectDescriptor.__na431c82543fbd77d89a31782())
					return;
				acia.mocapContext.Scene.abkm();
				a.Handled = true;
			}
			void RunSceneThree(KeyEventArgs a)
			{
				if (!acia.mocapContext.ProjectDescriptor.__na431c82543fbd77d89a31782())
					return;
				acia.mocapContext.Scene.abki();
				a.Handled = true;
			}
			void ResetTimeline(KeyEventArgs a)
			{
				acia.SelectDefaultMode();
				a.Handled = true;
			}
			void SelectPreviousItem(KeyEventArgs a)
			{
				acia.StepBackFrame(this, new RoutedEventArgs());
				a.Handled = true;
			}
			void SelectNextItem(KeyEventArgs a)
			{
				acia.SeekToRegionEnd(this, new RoutedEventArgs());
				a.Handled = true;
			}
			void ApplyFourthCommand(KeyEventArgs a)
			{
				acia.StepForwardFrame(this, new RoutedEventArgs());
				a.Handled = true;
			}
			void SetRegionEnd(KeyEventArgs a)
			{
				// Copies the current frame into the region's end. With frame 120 current, O makes
				// 120 the region end.
				acia.mocapContext.Project.RegionOfInterest.SetEndFrame(acia.mocapContext.CurrentFrame);
				a.Handled = true;
			}
			void SetRegionBegin(KeyEventArgs a)
			{
				acia.mocapContext.Project.RegionOfInterest.SetBeginFrame(acia.mocapContext.CurrentFrame);
				a.Handled = true;
			}
			void EnableFirstToggle(KeyEventArgs a)
			{
				// The key is consumed even when the toggle is disabled or hidden, so it never
				// falls through to other handlers.
				if (acia.firstToggle.IsEnabled && acia.firstToggle.Visibility == Visibility.Visible)
					acia.firstToggle.IsChecked = true;
				a.Handled = true;
			}
			void EnableSecondToggle(KeyEventArgs a)
			{
				if (acia.secondToggle.IsEnabled && acia.secondToggle.Visibility == Visibility.Visible)
					acia.secondToggle.IsChecked = true;
				a.Handled = true;
			}
			void EnableThirdToggle(KeyEventArgs a)
			{
				if (acia.thirdToggle.IsEnabled && acia.thirdToggle.Visibility == Visibility.Visible)
					acia.thirdToggle.IsChecked = true;
				a.Handled = true;
			}
			void OnPlaybackKeyDown(KeyEventArgs a)
			{
				// Auto-repeat events are ignored, so holding Space calls TogglePlayback once, not
				// once per repeat.
				if (!a.IsRepeat)
					acia.TogglePlayback(true);
				a.Handled = true;
			}
			void OnPlaybackKeyUp(KeyEventArgs a)
			{
				if (!a.IsRepeat)
					acia.TogglePlayback(false);
				a.Handled = true;
			}
			void SelectRadioByIndex(KeyEventArgs a, int selectedCamera)
			{
				// DataContext holds a zero-based int, so key D3 (selectedCamera 3) matches the
				// button whose DataContext is 2. A non-int DataContext fails the unboxing cast,
				// and two matching buttons make SingleOrDefault throw.
				var rbtn = acia.cameraList.Items.Cast<object>().Where(m=>m is System.Windows.Controls.RadioButton).Select(m=>(System.Windows.Controls.RadioButton)m).SingleOrDefault(m => (int)m.DataContext + 1== selectedCamera);
				// Handled is set only on a match, so a digit with no usable camera keeps routing.
				if (rbtn != null && rbtn.IsEnabled && rbtn.Visibility == Visibility.Visible)
				{
					acia.OnCameraSelected(rbtn, new RoutedEventArgs());
					a.Handled = true;
				}
			}
			void SelectRadioThree(KeyEventArgs a)
			{
				SelectRadioByIndex(a, 3);
			}
			void SelectRadioFour(KeyEventArgs a)
			{
				SelectRadioByIndex(a, 4);
			}
			void SelectRadioFive(KeyEventArgs a)
			{
				SelectRadioByIndex(a, 5);
			}
			void SelectRadioSix(KeyEventArgs a)
			{
				SelectRadioByIndex(a, 6);
			}
			void SelectRadioSeven(KeyEventArgs a)
			{
				SelectRadioByIndex(a, 7);
			}
			void SelectRadioNine(KeyEventArgs a)
			{
				SelectRadioByIndex(a, 9);
			}
		}

		sealed partial class WaitHandleProvider : evveTix.MotionCapture.MocapContext.cjf
		{
			readonly MainWindow owner;
			readonly string name;
			/// <summary>
			/// Created unsignaled, so a wait on the returned handle blocks until something sets it.
			/// </summary>
			readonly System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false);

			public WaitHandleProvider(MainWindow owner, string name)
			{
				this.owner = owner;
				this.name = name;
			}

			/// <summary>
			/// Returns the same event instance on every call.
			/// </summary>
			public System.Threading.WaitHandle GetWaitHandle()
			{
				return this.completed;
			}
		}
	}
}
