/*
 * Maps keyboard shortcuts in the main window to editor actions such as choosing a mode, stepping,
 * seeking, playing and selecting a camera. The mode and camera handlers act only on controls that
 * are enabled and visible. A set of small helper classes carries state for callbacks.
 * CallbackContext starts an import job and waits for it to finish. UiDispatchState queues a
 * refresh and may post the file-options prompt to the UI thread. ActionInvoker turns a routed
 * event into a call to an Action<T> with a stored argument.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace App.Views
{
	internal sealed partial class MainWindow2 : ExportWindow, IComponentConnector
	{
		private sealed partial class KeyHandlers
		{
			/// <summary>
			/// The key is marked handled even when the radio is disabled or hidden, so later
			/// handlers that skip handled events do not act on it.
			/// </summary>
			private void CheckFirstOption(KeyEventArgs args)
			{
				if (editor.ModeRadioTwo.IsEnabled && editor.ModeRadioTwo.Visibility == Visibility.Visible)
				{
					editor.ModeRadioTwo.IsChecked = true;
				}
				args.Handled = true;
			}

			private void CheckSecondOption(KeyEventArgs args)
			{
				if (editor.ModeRadioOne.IsEnabled && editor.ModeRadioOne.Visibility == Visibility.Visible)
				{
					editor.ModeRadioOne.IsChecked = true;
				}
				args.Handled = true;
			}

			private void CheckThirdOption(KeyEventArgs args)
			{
				if (editor.ModeRadioZero.IsEnabled && editor.ModeRadioZero.Visibility == Visibility.Visible)
				{
					editor.ModeRadioZero.IsChecked = true;
				}
				args.Handled = true;
			}

			private void ResetSelection(KeyEventArgs args)
			{
				editor.SelectDefaultMode();
				args.Handled = true;
			}

			private void InvokeFirstCommand(KeyEventArgs args)
			{
				editor.OnStepBackClicked(this, new RoutedEventArgs());
				args.Handled = true;
			}

			private void InvokeSecondCommand(KeyEventArgs args)
			{
				editor.SeekRegion(this, new RoutedEventArgs());
				args.Handled = true;
			}

			private void InvokeThirdCommand(KeyEventArgs args)
			{
				editor.StepForward(this, new RoutedEventArgs());
				args.Handled = true;
			}

			private void ReleaseOption(KeyEventArgs args)
			{
				// IsRepeat filters out keyboard auto-repeat, so holding the key calls
				// UpdatePlayingState once per press rather than once per repeat.
				if (!args.IsRepeat)
				{
					editor.UpdatePlayingState(false);
				}
				args.Handled = true;
			}

			private void PressOption(KeyEventArgs args)
			{
				if (!args.IsRepeat)
				{
					editor.UpdatePlayingState(true);
				}
				args.Handled = true;
			}

			/// <summary>
			/// Matches a toolbar radio whose DataContext, cast to int, plus one equals index; for
			/// example, index 4 selects the radio with DataContext 3. Items that are not
			/// RadioButton are skipped. SingleOrDefault throws if two radios match, and the cast
			/// throws if a radio's DataContext is not an int. The event is marked handled only when
			/// a radio is actually selected, so unmatched keys keep routing.
			/// </summary>
			private void SelectRadioByIndex(KeyEventArgs args, int index)
			{
				RadioButton radio = editor.cameraToolBar.Items.Cast<object>()
					.Where(item => item is RadioButton)
					.Select(item => (RadioButton)item)
					.Where(button => (int)button.DataContext + 1 == index)
					.SingleOrDefault();
				if (radio != null && radio.IsEnabled && radio.Visibility == Visibility.Visible)
				{
					editor.OnCameraSelected(radio, new RoutedEventArgs());
					args.Handled = true;
				}
			}

			private void SelectRadioOne(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 1);
			}

			private void SelectRadioTwo(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 2);
			}

			private void SelectRadioFour(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 4);
			}

			private void SelectRadioSix(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 6);
			}

			private void SelectRadioSeven(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 7);
			}

			private void SelectRadioEight(KeyEventArgs args)
			{
				SelectRadioByIndex(args, 8);
			}
		}

		private sealed class CallbackContext
		{
			public MainWindow2 Owner;

			public string FilePath;

			/// <summary>
			/// Hands the job to the session and records the file's directory, then blocks the
			/// calling thread on the job's wait handle until the job signals it.
			/// </summary>
			internal void Execute()
			{
				VideoImportJob job = new VideoImportJob(Owner, FilePath);
				Owner.session.NotifyCharacterEvent(FilePath, job);
				FileDialogHelper.SaveLastDirectory(FilePath);
				job.GetWaitHandle().WaitOne();
			}
		}

		private sealed class UiDispatchState
		{
			public MainWindow2 Owner;

			public string FilePath;

			public Action PendingAction;

			/// <summary>
			/// A refresh is queued in every case. When proceed is true, the ShowMessage delegate is
			/// created on first use and reused afterwards. BeginInvoke queues it without waiting.
			/// </summary>
			internal void Post(bool proceed)
			{
				Owner.QueueRefresh();
				if (proceed)
				{
					Dispatcher dispatcher = Owner.Dispatcher;
					Action action = PendingAction;
					if (action == null)
					{
						action = new Action(ShowMessage);
						PendingAction = action;
					}
					dispatcher.BeginInvoke(action);
				}
			}

			internal void ShowMessage()
			{
				Owner.ShowFileOptions(FilePath);
			}
		}

		private sealed class ActionInvoker<T>
		{
			public T Argument;

			public ActionHolder<T> Holder;

			/// <summary>
			/// Ignores sender and args and passes the stored Argument to Holder's callback; Holder
			/// must be assigned before the event fires.
			/// </summary>
			internal void OnRaised(object sender, RoutedEventArgs args)
			{
				Holder.Callback(Argument);
			}
		}

		private sealed class ActionHolder<T>
		{
			public Action<T> Callback;
		}
	}
}
