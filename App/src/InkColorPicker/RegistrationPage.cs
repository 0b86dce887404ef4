/*
 * Registration step of the wizard. Next takes a FormData snapshot of the fields and validates it
 * in a fixed order. On the first problem it shows the message in ErrorLabel and stays on the page.
 * When every check passes it hands the values to AppHost.Register and moves on to a
 * CalibrationPage. Next is always enabled, so no change notifications are raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace InkColorPicker
{
   /// <summary>
   /// Interaction logic for RegistrationPage.xaml
   /// </summary>
   internal sealed partial class RegistrationPage : ViewBase, IWizardStep
   {
      private FormData GetFormData()
      {
         return new FormData(this);
      }

      #region IWizardStep implementation

      StepResult IWizardStep.GetResult()
      {
         return StepResult.None;
      }

      string IWizardStep.GetTitle()
      {
         return "Registration";
      }

      void IWizardStep.FocusInput()
      {
         NameTextBox.Focus();
      }

      IWizardStep IWizardStep.GetNextStep()
      {
         // A fresh snapshot on each click, so edits made after a failed attempt are seen on the
         // next one.
         FormData data = GetFormData();
         string error = data.Validate();
         if (!string.IsNullOrEmpty(error))
         {
            ErrorLabel.Text = error;
            ErrorLabel.Visibility = Visibility.Visible;
            return null;
         }

         AppHost.Register(data.OptIn, data.EmailText, data.NameText, data.KeyText);
         return new CalibrationPage();
      }

      bool IWizardStep.CanGoNext()
      {
         return true;
      }

      void IWizardStep.AddCanGoNextChanged(EventHandler handler)
      {
         // do nothing
      }

      void IWizardStep.RemoveCanGoNextChanged(EventHandler handler)
      {
         // do nothing
      }

      #endregion

      /// <summary>
      /// Trimmed copy of the inputs taken at construction; it keeps the page so Validate can select
      /// and focus the field that failed.
      /// </summary>
      private sealed class FormData
      {
         private readonly RegistrationPage page;

         public readonly bool OptIn;
         public readonly string NameText;
         public readonly string EmailText;
         public readonly string KeyText;

         public FormData(RegistrationPage page)
         {
            this.page = page;
            // IsChecked is a nullable bool; only an explicit true counts as opt-in, and an
            // indeterminate box counts as false.
            OptIn = page.OptInCheckBox.IsChecked == true;
            NameText = page.NameTextBox.Text.Trim();
            EmailText = page.EmailTextBox.Text.Trim();
            KeyText = page.KeyTextBox.Text.Trim();
         }

         /// <summary>
         /// Returns null when valid, otherwise the message for the first failing check in the order
         /// name, e-mail format, then disposable address; the failing box gets its text selected
         /// and receives focus.
         /// </summary>
         public string Validate()
         {
            // Names shorter than two characters after trimming are rejected, e.g. "A".
            if (string.IsNullOrEmpty(NameText) || NameText.Length < 2)
            {
               page.NameTextBox.SelectAll();
               page.NameTextBox.Focus();
               return "Please enter your name.";
            }

            if (string.IsNullOrEmpty(EmailText) || !Validator.IsValidEmail(EmailText))
            {
               page.EmailTextBox.SelectAll();
               page.EmailTextBox.Focus();
               return "Please enter a valid e-mail address.";
            }

            // Disposable addresses are refused only when the user opted in; without opt-in they
            // pass.
            if (OptIn && Validator.IsDisposableEmail(EmailText))
            {
               page.EmailTextBox.SelectAll();
               page.EmailTextBox.Focus();
               return "This e-mail address cannot be used.";
            }

            return null;
         }
      }
   }
}
