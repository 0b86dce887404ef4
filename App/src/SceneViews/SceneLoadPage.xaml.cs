/*
 * A wizard page where the user picks a scene file for the shared SceneSourceModel. LoadScene
 * parses the file as XML, deserializes its cameras and stores ScenePath on the model only if the
 * camera count matches the model's camera sources. The model's ScenePath change raises the page's
 * can-go-next event, so the wizard asks CanGoNext again. CanGoNext is true once the path is
 * non-empty, and the next page is a SceneSummaryPage built on the same model.
 */
using System.Windows;
using evveTix.Optics;
using System.Xml.XPath;
using System.ComponentModel;
using System;


namespace SceneViews
{
	public sealed partial class SceneLoadPage : PageControl, IWizardPage
	{
		/// <summary>
		/// Listeners added by the wizard through AddCanGoNextChanged; raised on every ScenePath
		/// change.
		/// </summary>
		private EventHandler canGoNextChanged;
		private SceneSourceModel model;

		internal SceneLoadPage(SceneSourceModel model)
			: this()
		{
			SetViewModel(model);
			this.DataContext = model;
			// GetViewModel reads the field that SetViewModel just assigned, so the subscription
			// must come after it.
			GetViewModel().PropertyChanged += new PropertyChangedEventHandler(Model_PropertyChanged);
		}

		void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ScenePath")
			{
				EventHandler handler = canGoNextChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}

		internal SceneSourceModel GetViewModel()
		{
			return model;
		}

		private void SetViewModel(SceneSourceModel value)
		{
			model = value;
		}

		bool IWizardPage.IsFinalPage()
		{
			return false;
		}

		void IWizardPage.OnLeave()
		{
		}

		IWizardPage IWizardPage.CreateNextPage()
		{
			return new SceneSummaryPage(GetViewModel());
		}

		bool IWizardPage.CanGoNext()
		{
			// LoadScene sets ScenePath only after the camera count check passes, so a failed load
			// leaves this result as it was.
			return !string.IsNullOrEmpty(GetViewModel().ScenePath);
		}

		void IWizardPage.AddCanGoNextChanged(EventHandler handler)
		{
			canGoNextChanged += handler;
		}

		void IWizardPage.RemoveCanGoNextChanged(EventHandler handler)
		{
			canGoNextChanged -= handler;
		}

		private void ButtonScene_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialogWrapper();
			dialog.Title = Strings.CameraSetupSelector;
			dialog.SetFilter(Strings.SceneFileFilter);
			dialog.SetDefaultExtension(Strings.SceneFileExtension);
			// A cancelled dialog leaves the model untouched.
			using (dialog)
			{
				if (dialog.ShowDialog(Window.GetWindow(this)) == true)
				{
					LoadScene(dialog.FileName);
				}
			}
		}

		void LoadScene(string path)
		{
			try
			{
				XPathDocument document = new XPathDocument(path);
				var cameras = Camera.Deserialize(document);
				// Example: a scene with 3 cameras against 4 camera sources throws here, and the
				// previous ScenePath is kept.
				if (cameras.Count != GetViewModel().Sources.CamerasCount)
					throw new Exception(Strings.DoesNotMatchCamerasSources);
				GetViewModel().ScenePath = path;
			}
			catch (Exception exc)
			{
				// Read, parse and count errors all end here and are shown, not rethrown.
				MessageBox.Show(Window.GetWindow(this), exc.Message, Strings.UnableLoadFile);
			}
		}
	}
}
