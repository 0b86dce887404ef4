/*
 * Lets the user nudge a camera's field of view stored in a CameraState. The internal constructor
 * stores that state and also makes it the DataContext, so XAML bindings and the repeat-button
 * handlers work on the same object. As an IScenePage it always reports itself available and
 * loaded, names no next loader, and sets manual FOV mode in place of building context menus.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using T = System.Threading;

using ixmeDex.NewProjectWizard;

namespace App.CameraControls
{
	public sealed partial class CameraFovView : ComponentBase, IScenePage
	{
		private CameraState state;

		public CameraFovView()
		: base()
		{
			InitializeComponent();
		}

		internal CameraFovView(CameraState cameraState)
		: this()
		{
			SetState(cameraState);
			DataContext = cameraState;
		}

		internal CameraState GetViewState()
		{
			return state;
		}

		private void SetState(CameraState cameraState)
		{
			state = cameraState;
		}

		/// <summary>
		/// Each click or repeat step lowers CameraFov by 0.1, with no bound here: 1.0 becomes 0.9.
		/// </summary>
		private void RepeatButton_Click(object sender, RoutedEventArgs e)
		{
			GetViewState().CameraFov -= 0.1;
		}

		private void RepeatButton_Click_1(object sender, RoutedEventArgs e)
		{
			GetViewState().CameraFov += 0.1;
		}

		#region IScenePage Members

		string IScenePage.GetUIFileName()
		{
			return StringTable.GetString(563288392);
		}

		bool IScenePage.IsAvailable()
		{
			return true;
		}

		void IScenePage.SetupFormSettings(EventHandler formSettingsHandler)
		{
		}

		void IScenePage.SetupBindings(EventHandler bindingsHandler)
		{
		}

		void IScenePage.SetupContextMenus()
		{
			GetViewState().FovMode = FovMode.Manual;
		}

		IScenePage IScenePage.GetNextLoader()
		{
			return null;
		}

		bool IScenePage.IsLoaded()
		{
			return true;
		}

		void IScenePage.SetupChangeHandlers(EventHandler changeHandler)
		{
		}

		void IScenePage.RemoveChangeHandlers(EventHandler changeHandler)
		{
		}

		void IScenePage.UpdateForm()
		{
		}

		#endregion
	}
}
