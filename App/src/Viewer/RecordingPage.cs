/*
 * Provides a page where image clicks set the view model's ProjectSubKind to Action or Calibration.
 * GetSubPage rebuilds its cached sub-page from the current kind and depth each time it is asked.
 * In calibration with depth there is no sub-page; calibration without depth uses CameraZoomPanel;
 * every other kind uses the dje_… panel.
 */
namespace Viewer
{
	public sealed partial class RecordingPage : PageBase, IPanelHost
	{
		/// <summary>
		/// Cached, and replaced only when the required panel type changes, so repeated calls return
		/// the same instance.
		/// </summary>
		private IPanelHost subPage;

		private CameraModel viewModel;

		/// <summary>
		/// The parameterless constructor runs first; the model is stored and also set as
		/// DataContext for bindings.
		/// </summary>
		internal RecordingPage(CameraModel model)
			: this()
		{
			SetViewModel(model);
			DataContext = model;
		}

		internal CameraModel GetViewModel()
		{
			return viewModel;
		}

		private void SetViewModel(CameraModel model)
		{
			viewModel = model;
		}

		string IPanelHost.__n911f84297c4fece43f0867b7()
		{
			return "src/nav/Recording.xaml";
		}

		/// <summary>
		/// True only in the same case where UpdateSubPage sets subPage to null: the camera has
		/// depth and the kind is Calibration.
		/// </summary>
		bool IPanelHost.ShowCalibrationOnly()
		{
			if (!GetViewModel().ftw.HasDepth)
			{
				return false;
			}
			return GetViewModel().ProjectSubKind == evveTix.MotionCapture.ProjectSubKind.Calibration;
		}

		void IPanelHost.OnPageLoaded()
		{
		}

		IPanelHost IPanelHost.GetSubPage()
		{
			// Recomputed on every call so a kind chosen by an image click since the last call is
			// picked up.
			UpdateSubPage();
			return subPage;
		}

		bool IPanelHost.CanNavigate()
		{
			return true;
		}

		void IPanelHost.AddPageCompleted(System.EventHandler handler)
		{
		}

		void IPanelHost.RemovePageCompleted(System.EventHandler handler)
		{
		}

		void IPanelHost.ResetPage()
		{
		}

		private void OnActionImageMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			GetViewModel().ProjectSubKind = evveTix.MotionCapture.ProjectSubKind.Action;
		}

		private void OnCalibrationImageMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			GetViewModel().ProjectSubKind = evveTix.MotionCapture.ProjectSubKind.Calibration;
		}

		private void UpdateSubPage()
		{
			if (GetViewModel().ProjectSubKind == evveTix.MotionCapture.ProjectSubKind.Calibration)
			{
				if (GetViewModel().ftw.HasDepth)
				{
					subPage = null;
					return;
				}
				// The type check keeps an existing panel instead of building a new one on each
				// call.
				if (!(subPage is CameraZoomPanel))
				{
					subPage = new CameraZoomPanel(GetViewModel());
				}
			}
			else if (!(subPage is dje_qZVC3WWCPQCSWXG69APHK56PWUM9U3XSMZXC9Z9MSHU94HPLA2N43EQ3CA92FQ6Y389WTF7DW2YY6AFAJP9FJ52BTDPJYSFD8RQRPVK2_ejd))
			{
				subPage = new dje_qZVC3WWCPQCSWXG69APHK56PWUM9U3XSMZXC9Z9MSHU94HPLA2N43EQ3CA92FQ6Y389WTF7DW2YY6AFAJP9FJ52BTDPJYSFD8RQRPVK2_ejd(GetViewModel());
			}
		}

		/// <summary>
		/// Each option has two images with the same handler, so clicking either one selects that
		/// option.
		/// </summary>
		public void InitializeComponent()
		{
			System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel();
			panel.Orientation = System.Windows.Controls.Orientation.Horizontal;

			System.Windows.Controls.Image actionImage = new System.Windows.Controls.Image();
			actionImage.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnActionImageMouseLeftButtonDown);
			panel.Children.Add(actionImage);

			System.Windows.Controls.Image actionLabelImage = new System.Windows.Controls.Image();
			actionLabelImage.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnActionImageMouseLeftButtonDown);
			panel.Children.Add(actionLabelImage);

			System.Windows.Controls.Image calibrationImage = new System.Windows.Controls.Image();
			calibrationImage.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnCalibrationImageMouseLeftButtonDown);
			panel.Children.Add(calibrationImage);

			System.Windows.Controls.Image calibrationLabelImage = new System.Windows.Controls.Image();
			calibrationLabelImage.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnCalibrationImageMouseLeftButtonDown);
			panel.Children.Add(calibrationLabelImage);

			Content = panel;
		}
	}
}
