/*
 * Wizard step that records the outcome of a form submission and reports it to anyone subscribed
 * through the step's add and remove handler methods. When a submission finishes,
 * _onSubmitFormCompleted wraps the result in a ResultNotifier and runs it on the window's
 * dispatcher. There the outcome and message are stored and _stateChanged is raised. The step's
 * boolean query turns true as soon as any outcome, success or failure, has been stored.
 */
using System;
using System.Windows;

// ReSharper disable once CheckNamespace
namespace App.BoneSelection
{
	internal sealed partial class ActionResultWindow : WizardPageBase, IWizardStep
	{
		private EventHandler _stateChanged;
		private Action _onSuccess;
		/// <summary>
		/// Null until a submission completes; true and false both count as finished for the boolean
		/// query below.
		/// </summary>
		private bool? _isSubmitFormSuccess;
		private string _message;

		private void _onSubmit(object sender, RoutedEventArgs e)
		{
			Host.kut();
			if (_onSuccess != null)
			{
				_onSuccess();
			}
		}

		LoadStatus IWizardStep.__n4c24cf18f0b764a9e0179901() => LoadStatus.__n45e4c8bdb1af4d9b90da179d;
		string IWizardStep.__n304c8b8c57d693ed7deee5fb() => StringTable.iww(1475688638);

		void IWizardStep.__n577ccff98cfbd30a4e286232()
		{
			ResourceLoader.jgh().hac(ResourceLoader.jgi(), "pp>?oIt)rt", new object[] { this }, null, null);
		}

		IWizardStep IWizardStep.__n7e92902fd3b447594a2aa19b()
		{
			return (IWizardStep)ResourceLoader.jgh().hac(ResourceLoader.jgi(), "$a4l'It)rt", new object[] { this }, null, null);
		}

		bool IWizardStep.__n5b42ea439ea708d0bfa83d4f() => _isSubmitFormSuccess != null;
		void IWizardStep.__n39271a0ba7a0e21528c139f4(EventHandler value) => _stateChanged += value;
		void IWizardStep.__n0c80304c11e6413a94e66a12(EventHandler value) => _stateChanged -= value;

		private void _onSubmitFormCompleted(bool succeeded, string message)
		{
			var notifier = new ResultNotifier
			{
				Owner = this,
				Succeeded = succeeded,
				Message = message
			};

			// Invoke runs Complete synchronously on this window's dispatcher thread and blocks
			// until it returns, so the fields are written and handlers run on that thread.
			Dispatcher.Invoke(notifier.Complete);
		}

		private sealed class ResultNotifier
		{
			public ActionResultWindow Owner;
			public bool Succeeded;
			public string Message;

			public void Complete()
			{
				Owner.Host.kut();
				// The outcome and message are stored before the event fires, so handlers reading
				// the step already see the new values.
				Owner._isSubmitFormSuccess = Succeeded;
				Owner._message = Message;
				if (Owner._stateChanged != null)
				{
					Owner._stateChanged(Owner, EventArgs.Empty);
				}
			}
		}
	}
}
