using System;
namespace App.Views
{
	public sealed partial class FovWizardPage : SettingsPanel, IObservableItem
	{
		private ProjectDocument document;

		public FovWizardPage()
		{
			InitializeComponent();
		}

		internal FovWizardPage(ProjectDocument project) : this()
		{
			SetFovSettings(project);
			DataContext = project;
		}

		internal ProjectDocument GetFovSettings()
		{
			return document;
		}

		private void SetFovSettings(ProjectDocument project)
		{
			document = project;
		}

		string IObservableItem.GetLabel2()
		{
			return ResourceStrings4.GetString(-194581033);
		}

		bool IObservableItem.IsActive()
		{
			return true;
		}

		void IObservableItem.AddStateChanged(EventHandler handler)
		{
		}

		void IObservableItem.RemoveStateChanged(EventHandler handler)
		{
		}

		void IObservableItem.Start()
		{
			GetFovSettings().FovMode = ixmeDex.NewProjectWizard.FovMode.None;
			GetFovSettings().AutoAdjustFov = false;
		}

		IObservableItem IObservableItem.Duplicate()
		{
			return null;
		}

		bool IObservableItem.IsRunning()
		{
			return true;
		}

		void IObservableItem.AddFinished(EventHandler handler)
		{
		}

		void IObservableItem.RemoveFinished(EventHandler handler)
		{
		}

		void IObservableItem.Stop()
		{
		}
	}
}
