/*
 * A wizard page that binds its XAML to an ActorModel and has two buttons that nudge the model's
 * CameraFov. Its IWizardNavigation members always allow navigation, always report the page active
 * and return no host. Commit, invalidation and change listeners are ignored.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace AnimationEditor
{
	/// <summary>
	/// Interaction logic for MiscSettings.xaml
	/// </summary>
	public sealed partial class MiscSettings : WizardPageBase, IWizardNavigation
	{
		private ActorModel _viewModel;

		internal MiscSettings(ActorModel model) : this()
		{
			SetViewModel(model);
			// Bindings in the XAML resolve against the model through DataContext.
			this.DataContext = model;
		}

		internal ActorModel GetViewModel()
		{
			return _viewModel;
		}

		private void SetViewModel(ActorModel model)
		{
			_viewModel = model;
		}

		string IWizardNavigation.GetTitle()
		{
			return ResourceStrings4.GetString(1718360886);
		}

		bool IWizardNavigation.CanNavigate()
		{
			return true;
		}

		void IWizardNavigation.Commit()
		{
		}

		IWizardNavigation IWizardNavigation.GetHost()
		{
			return null;
		}

		bool IWizardNavigation.IsActive()
		{
			return true;
		}

		void IWizardNavigation.AddChangeListener(EventHandler handler)
		{
		}

		void IWizardNavigation.RemoveChangeListener(EventHandler handler)
		{
		}

		void IWizardNavigation.Invalidate()
		{
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Each click lowers CameraFov by 0.1 with no bound here, so 1.0 becomes 0.9 and
			// further clicks can take it to zero or below.
			GetViewModel().CameraFov -= 0.1;
		}

		private void RepeatButton_Click(object sender, RoutedEventArgs e)
		{
			// RepeatButton keeps firing while it is held, so holding it raises CameraFov by 0.1
			// per repeat.
			GetViewModel().CameraFov += 0.1;
		}
	}
}
