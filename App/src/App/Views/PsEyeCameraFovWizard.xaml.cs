/*
 * Twin of the manual field-of-view panel, except that Start selects the PsEyeWide field-of-view
 * mode on the shared ProjectDocument. The buttons step CameraFov by 0.1. The status members return
 * constants, so a host treats this panel as a finished last step, and its event registration
 * ignores handlers.
 */
using System;
using System.Windows;
using ixmeDex.NewProjectWizard;

namespace App.Views
{
	public sealed partial class PsEyeCameraFovWizard : SettingsPanel, IObservableItem
	{
		private ProjectDocument _calibration_data;

		public PsEyeCameraFovWizard()
		{
			InitializeComponent();
		}

		internal PsEyeCameraFovWizard(ProjectDocument calibration_data)
			: this()
		{
			_calibration_data = calibration_data;
			DataContext = calibration_data;
		}

		internal ProjectDocument CalibrationData
		{
			get { return _calibration_data; }
		}

		string IObservableItem.GetLabel2()
		{
			return ResourceStrings4.GetString(-194581426);
		}

		bool IObservableItem.IsActive()
		{
			return true;
		}

		void IObservableItem.AddStateChanged(EventHandler p_handler)
		{
		}

		void IObservableItem.RemoveStateChanged(EventHandler p_handler)
		{
		}

		void IObservableItem.Start()
		{
			// Runs whenever a host such as CustomFovWizard sets this panel up, so returning to it
			// restores PsEyeWide even if another step changed the mode.
			CalibrationData.FovMode = FovMode.PsEyeWide;
		}

		IObservableItem IObservableItem.Duplicate()
		{
			// Offers no next step; CustomFovWizard reacts to null by beeping and staying on this
			// panel.
			return null;
		}

		bool IObservableItem.IsRunning()
		{
			return true;
		}

		void IObservableItem.AddFinished(EventHandler p_handler)
		{
		}

		void IObservableItem.RemoveFinished(EventHandler p_handler)
		{
		}

		void IObservableItem.Stop()
		{
		}

		/// <summary>
		/// plus_button_repeated the click.
		/// </summary>
		/// <param name="p_sender">The p_sender.</param>
		/// <param name="p_e">The p_e.</param>
		private void plus_button_repeated__Click(object p_sender, RoutedEventArgs p_e)
		{
			CalibrationData.CameraFov = CalibrationData.CameraFov + 0.1;
		}

		/// <summary>
		/// minus_button_repeated the click.
		/// </summary>
		/// <param name="p_sender">The p_sender.</param>
		/// <param name="p_e">The p_e.</param>
		private void minus_button_repeated__Click(object p_sender, RoutedEventArgs p_e)
		{
			// Each click lowers the value by 0.1, for example 1.0 becomes 0.9; nothing here keeps
			// it from going below zero.
			CalibrationData.CameraFov = CalibrationData.CameraFov - 0.1;
		}
	}
}
