/*
 * Runs a wizard dialog that shows a chain of jobs one at a time. ShowJob places the current IJob
 * in contentHost and subscribes OnJobChanged to it. It also sets the status text, the primary
 * button's label and the visibility of both buttons from the job's ResultKind. A primary click, or
 * a Waiting job that reports it is ready, asks the current job for the next one and shows it,
 * until a Finished or Failed job lets the click close the window. The static helpers pass their
 * arguments to a ScriptLoader call and cast whatever it returns.
 */
#pragma warning disable 1591

namespace Viewer
{
	internal sealed partial class DepthCalibWizardDlg : System.Windows.Window
	{
		/// <summary>
		/// The job now on screen; only ShowJob replaces it, and OnJobChanged stays subscribed to it
		/// until then.
		/// </summary>
		private IJob job;

		internal System.Windows.Controls.TextBlock statusText;

		internal System.Windows.Controls.Grid contentGrid;

		internal System.Windows.Controls.Image statusImage;

		internal System.Windows.Controls.UserControl contentHost;

		internal System.Windows.Controls.Button primaryButton;

		internal System.Windows.Controls.Button secondaryButton;

		/// <summary>
		/// Becomes Success when a Finished job is shown and Failure when a Failed one is; otherwise
		/// it keeps its default value.
		/// </summary>
		private DialogResult dialogResult;

		internal static bool CanClose(System.Windows.Window window)
		{
			// The unboxing cast throws if the call returns null or a value that is not a bool.
			return (bool)ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "pO_Yqn*f`6", new object[1]
			{
				window
			}, null, null);
		}

		internal static bool CanHandle(System.Windows.Window window, TaskArgument argument)
		{
			return (bool)ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "4dbL\"n*f`6", new object[2]
			{
				window,
				argument
			}, null, null);
		}

		internal static bool CanRetry(System.Windows.Window window)
		{
			return (bool)ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "RYC\"ln*f`6", new object[1]
			{
				window
			}, null, null);
		}

		internal static DialogResult GetDialogResult(System.Windows.Window window)
		{
			return (DialogResult)ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "C7\"2Nn*f`6", new object[1]
			{
				window
			}, null, null);
		}

		public DialogResult Result()
		{
			return dialogResult;
		}

		private void SetResult(DialogResult result)
		{
			dialogResult = result;
		}

		private void OnPrimaryButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// In these two states the button reads "Finish" or "Close", and ShowJob has already
			// stored the result, so all that is left is to close.
			if (GetJob().__n33d2c1040d3228c4f6bcb448() == ResultKind.Finished || GetJob().__n33d2c1040d3228c4f6bcb448() == ResultKind.Failed)
			{
				Close();
				return;
			}
			try
			{
				// The wait cursor is cleared on both paths so a failing step does not leave it
				// stuck.
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				// If __n58d6feb9cfe20d6332c6be10 returns null, ShowJob beeps and the current job
				// stays on screen.
				ShowJob(GetJob().__n58d6feb9cfe20d6332c6be10());
				System.Windows.Input.Mouse.OverrideCursor = null;
			}
			catch (System.Exception caught)
			{
				System.Exception ex = caught;
				// Unwraps to the innermost exception, so a wrapper around an I/O error shows the
				// I/O message.
				while (ex.InnerException != null)
				{
					ex = ex.InnerException;
				}
				System.Windows.Input.Mouse.OverrideCursor = null;
				System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			}
		}

		private IJob GetJob()
		{
			return job;
		}

		private void ShowJob(IJob nextJob)
		{
			// Nothing changes here: the old subscription, content and buttons all stay as they
			// were.
			if (nextJob == null)
			{
				System.Console.Beep();
				return;
			}
			// Unsubscribes before replacing the job so the old job's change events no longer drive
			// these buttons.
			if (job != null)
			{
				job.__n0139f6a3df3ea5af01aa9ddc(OnJobChanged);
			}
			job = nextJob;
			job.__n9a5c22b30acfde7f51c5017b(OnJobChanged);
			contentHost.Content = job;
			statusText.Text = job.__n4abeb8d18672bcbe22a54caa();
			primaryButton.IsEnabled = job.__n01ef73602b609a1b08053fd3();
			switch (job.__n33d2c1040d3228c4f6bcb448())
			{
			case ResultKind.InProgress:
				primaryButton.Visibility = System.Windows.Visibility.Visible;
				primaryButton.Content = "Next";
				secondaryButton.Visibility = System.Windows.Visibility.Visible;
				break;
			case ResultKind.Finished:
				SetResult(Viewer.DialogResult.Success);
				primaryButton.Visibility = System.Windows.Visibility.Visible;
				primaryButton.Content = "Finish";
				secondaryButton.Visibility = System.Windows.Visibility.Collapsed;
				break;
			case ResultKind.Failed:
				SetResult(Viewer.DialogResult.Failure);
				primaryButton.Visibility = System.Windows.Visibility.Visible;
				primaryButton.Content = "Close";
				secondaryButton.Visibility = System.Windows.Visibility.Collapsed;
				break;
			// The primary button is hidden because OnJobChanged advances on its own once the job
			// reports it is ready.
			case ResultKind.Waiting:
				primaryButton.Visibility = System.Windows.Visibility.Collapsed;
				secondaryButton.Visibility = System.Windows.Visibility.Visible;
				break;
			default:
				// By this point the content, text and subscription have already switched to the
				// new job.
				throw new System.NotSupportedException();
			}
			// Called only after the dialog has subscribed and set the buttons.
			job.__n5456fd8d5c5f92edaef560f4();
		}

		private void OnJobChanged(object sender, System.EventArgs e)
		{
			// Outside Waiting, a change only refreshes the enabled state. In Waiting, readiness
			// triggers a simulated click, which falls through to fetching the next job.
			if (GetJob().__n33d2c1040d3228c4f6bcb448() != ResultKind.Waiting)
			{
				primaryButton.IsEnabled = GetJob().__n01ef73602b609a1b08053fd3();
				return;
			}
			if (GetJob().__n01ef73602b609a1b08053fd3())
			{
				OnPrimaryButtonClick(primaryButton, new System.Windows.RoutedEventArgs());
			}
		}

		/// <summary>
		/// Builds the layout in code with three rows: status text, a cell in which statusImage and
		/// contentHost overlap, and right-aligned buttons; only the primary button gets a Click
		/// handler.
		/// </summary>
		public void InitializeComponent()
		{
			System.Windows.Controls.Grid root = new System.Windows.Controls.Grid();
			root.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
			root.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
			root.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });

			statusText = new System.Windows.Controls.TextBlock();
			System.Windows.Controls.Grid.SetRow(statusText, 0);
			root.Children.Add(statusText);

			contentGrid = new System.Windows.Controls.Grid();
			System.Windows.Controls.Grid.SetRow(contentGrid, 1);
			statusImage = new System.Windows.Controls.Image();
			contentGrid.Children.Add(statusImage);
			contentHost = new System.Windows.Controls.UserControl();
			contentGrid.Children.Add(contentHost);
			root.Children.Add(contentGrid);

			System.Windows.Controls.StackPanel buttonPanel = new System.Windows.Controls.StackPanel();
			buttonPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
			buttonPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
			System.Windows.Controls.Grid.SetRow(buttonPanel, 2);
			primaryButton = new System.Windows.Controls.Button();
			primaryButton.Click += new System.Windows.RoutedEventHandler(OnPrimaryButtonClick);
			buttonPanel.Children.Add(primaryButton);
			secondaryButton = new System.Windows.Controls.Button();
			buttonPanel.Children.Add(secondaryButton);
			root.Children.Add(buttonPanel);

			Content = root;
		}
	}
}
