/*
 * Keyboard handlers in the nested KeyHandlers class forward key presses to the window object held
 * in ajch: they check one of three mode buttons, invoke four action handlers, switch playback on
 * key down and up, and pick a camera radio button from the toolbar by its one-based position.
 * Every handler marks the key event handled, except camera selection, which does so only when a
 * matching button exists. The file also holds a dialog that edits a bound JitterRemovalOptions
 * object, and a multi-value converter that scales a playback position to a length.
 */
using evveTix.MotionCapture;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ActorSetupWizard
{
	sealed partial class MainWindow3 : NotifyingWindow
	{
		sealed partial class KeyHandlers
		{
			void CheckFirstOption(KeyEventArgs args)
			{
				// A hidden or disabled mode button is left unchanged, but the key is still
				// consumed.
				if (ajch.HoldModeButton.IsEnabled)
				{
					if (ajch.HoldModeButton.Visibility == Visibility.Visible)
					{
						ajch.HoldModeButton.IsChecked = true;
					}
				}
				args.Handled = true;
			}
			void CheckSecondOption(KeyEventArgs args)
			{
				if (ajch.SmoothModeButton.IsEnabled)
				{
					if (ajch.SmoothModeButton.Visibility == Visibility.Visible)
					{
						ajch.SmoothModeButton.IsChecked = true;
					}
				}
				args.Handled = true;
			}
			void CheckThirdOption(KeyEventArgs args)
			{
				if (ajch.StepModeButton.IsEnabled)
				{
					if (ajch.StepModeButton.Visibility == Visibility.Visible)
					{
						ajch.StepModeButton.IsChecked = true;
					}
				}
				args.Handled = true;
			}
			void ResetKeyOptions(KeyEventArgs args)
			{
				ajch.SelectVideoMode();
				args.Handled = true;
			}
			void RaiseFirstAction(KeyEventArgs args)
			{
				ajch.OnFirstActionClick(this, new RoutedEventArgs());
				args.Handled = true;
			}
			void RaiseSecondAction(KeyEventArgs args)
			{
				ajch.OnSecondActionClick(this, new RoutedEventArgs());
				args.Handled = true;
			}
			void RaiseThirdAction(KeyEventArgs args)
			{
				ajch.OnThirdActionClick(this, new RoutedEventArgs());
				args.Handled = true;
			}
			void RaiseFourthAction(KeyEventArgs args)
			{
				ajch.OnFourthActionClick(this, new RoutedEventArgs());
				args.Handled = true;
			}
			void ReleaseKeyState(KeyEventArgs args)
			{
				// Holding a key fires repeated key events; skipping them applies the playback
				// change once per press, while the repeats are still marked handled.
				if (!args.IsRepeat)
				{
					ajch.SetPlaybackEnabled(false);
				}
				args.Handled = true;
			}
			void PressKeyState(KeyEventArgs args)
			{
				if (!args.IsRepeat)
				{
					ajch.SetPlaybackEnabled(true);
				}
				args.Handled = true;
			}
			void SelectRadioByIndex(KeyEventArgs args, int index)
			{
				RadioButton button;
				// Each radio button's DataContext is read as a zero-based int, so index 3 matches
				// the button whose DataContext is 2. Toolbar items that are not radio buttons are
				// skipped. SingleOrDefault gives null when no button matches.
				button = ajch.CameraToolBar.Items.Cast<object>().Where(item => item is RadioButton).Select(item => (RadioButton)item).Where(item => (int)item.DataContext + 1 == index).SingleOrDefault();
				if (button != null)
				{
					if (button.IsEnabled)
					{
						if (button.Visibility == Visibility.Visible)
						{
							ajch.OnCameraSelected(button, new RoutedEventArgs());
							// The event is marked handled only when a camera was selected, so an
							// unmatched key stays unhandled.
							args.Handled = true;
						}
					}
				}
			}
			void SelectRadioOne(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 1);
			}
			void SelectRadioTwo(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 2);
			}
			void SelectRadioThree(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 3);
			}
			void SelectRadioFive(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 5);
			}
			void SelectRadioSeven(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 7);
			}
			void SelectRadioEight(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 8);
			}
			void SelectRadioNine(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 9);
			}
		}
	}
	public sealed partial class JitterRemovalDialog : Window
	{
		JitterRemovalOptions options;
		public JitterRemovalDialog()
		{
			InitializeComponent();
		}
		public JitterRemovalOptions GetOptions()
		{
			return options;
		}
		public void SetOptions(JitterRemovalOptions value)
		{
			// The same value becomes the binding source, so the dialog's controls edit what
			// GetOptions returns.
			options = value;
			DataContext = value;
		}
		void OnOkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
		void OnCancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
		void OnResetClick(object sender, RoutedEventArgs e)
		{
			// Reset replaces the stored object, so after it GetOptions returns the new one, not
			// the value passed to SetOptions.
			SetOptions(new JitterRemovalOptions(false));
		}
	}
	sealed class TimeScaleConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// An unset binding yields zero in the target type instead of a failed cast.
			if (values.Contains(DependencyProperty.UnsetValue))
			{
				return System.Convert.ChangeType(0, targetType);
			}
			TimeSpan position = (TimeSpan)values[0];
			TimeSpan duration = (TimeSpan)values[1];
			double length = System.Convert.ToDouble(values[2]);
			// Values are position, duration and length: 30 s of 120 s over a length of 400 gives
			// 100. A zero duration gives 0, avoiding a division by zero.
			return System.Convert.ChangeType(duration.TotalSeconds > 0 ? length * (position.TotalSeconds / duration.TotalSeconds) : 0d, targetType);
		}
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// The converter works one way only.
			throw new NotSupportedException();
		}
	}
}
