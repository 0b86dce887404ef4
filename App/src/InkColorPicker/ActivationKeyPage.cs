/*
 * Collects an activation key for the wizard. Pasted or clipboard text goes through OnPaste into
 * KeyTextBox, and each text change cleans the key with GetRemappedCode and updates the can-go-next
 * flag. Handlers registered by the wizard are told only when that flag actually flips. When the
 * wizard asks for the next step, the cleaned key is sent to AppHost.ActivateKey, and the outcome
 * picks the activated, error or offline step. Failed paste attempts and a missing support address
 * end in a beep rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace InkColorPicker
{
   /// <summary>
   /// Interaction logic for ActivationKeyPage.xaml
   /// </summary>
   internal sealed partial class ActivationKeyPage : ViewBase, IWizardStep
   {
      /// <summary>
      /// Besides naming the service, this text is removed from the key box in GetRemappedCode, in
      /// both its given and lower-case forms, so it never counts as part of the key.
      /// </summary>
      public static readonly string ACTIVATION_SERVICE_URL = "https://www.secure-registration-system.com/LocalFile/Reg.aspx";

      /// <summary>
      /// Number of read attempts OnPaste makes; the first call that returns without throwing ends
      /// the loop.
      /// </summary>
      private const int PASTE_RETRY_COUNT = 3;
      private const string UNICODE_DIACRITIC = "\u0301";
      private const string HTML_DOUBLE_QUOTE = "&quot;";

      /// <summary>
      /// Cancels the default paste so the box never gets the raw data; only the text format, with
      /// conversion allowed, is read and then written trimmed through OnPaste.
      /// </summary>
      private void txtActivationCode_DataObjectPasting(object sender, DataObjectPastingEventArgs e)
      {
         // intercept the pasted data
         e.Handled = true;
         e.CancelCommand();

         IDataObject dataObject = e.SourceDataObject;

         if (dataObject != null)
         {
            if (dataObject.GetDataPresent(DataFormats.Text, true))
            {
               if (OnPaste(() => dataObject.GetData(DataFormats.Text) as string)) { return; }
            }
         }

         // fallback - beep
         Console.Beep();
      }

      /// <summary>
      /// Returns the box text with the diacritic, the HTML quote entity and the service address
      /// removed; an empty result means there is no usable key, e.g. a box holding only that
      /// address yields an empty string and keeps Next disabled.
      /// </summary>
      private string GetRemappedCode()
      {
         return KeyTextBox.Text
            .Replace(UNICODE_DIACRITIC, string.Empty)   // strip proofread symbols
            .Replace(HTML_DOUBLE_QUOTE, string.Empty)
            .Replace(ACTIVATION_SERVICE_URL, string.Empty)
            .Replace(ACTIVATION_SERVICE_URL.ToLower(), string.Empty);
      }

      /// <summary>
      /// Copies the support address to the clipboard instead of navigating, and beeps when AppHost
      /// has none.
      /// </summary>
      private void lblGetActivationCode_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
      {
         e.Handled = true;

         string url = AppHost.GetInstance().SupportUrl;
         if (string.IsNullOrEmpty(url))
         {
            Console.Beep();
         }
         else
         {
            Clipboard.SetText(url);
         }
      }

      /// <summary>
      /// Reads the clipboard directly and takes the same path as a paste into the box; missing or
      /// blank text beeps.
      /// </summary>
      private void lblPasteFrom_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
      {
         // intercept paste the clipboard data
         e.Handled = true;

         if (Clipboard.ContainsText())
         {
            if (OnPaste(() => Clipboard.GetText())) { return; }
         }

         // fallback - beep
         Console.Beep();
      }

      /// <summary>
      /// Setting KeyTextBox.Text in OnPaste also raises this event, so a paste updates the Next
      /// state too.
      /// </summary>
      private void KeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         ChangeOnlineCondition(!string.IsNullOrEmpty(GetRemappedCode()));
      }

      /// <summary>
      /// Try to get the text part of the dataobject a few times before giving up
      /// </summary>
      /// <param name="func">Method to invoke to get the text part of the <see cref="IDataObject"/></param>
      /// <returns>True if ActivationCode was successfully aquired</returns>
      private bool OnPaste(Func<string> func)
      {
         // Stays empty if every attempt throws, which makes the method return false.
         string text = string.Empty;

         // allow for retry because of concurrency with other apps or AV scanning
         for (int i = 0; i < PASTE_RETRY_COUNT; i++)
         {
            try
            {
               // A call that returns stops the retries even if its result is null or empty; only
               // an exception leads to another attempt.
               text = func();
               break;
            }
            catch (Exception) // ignore exceptions
            { }
         }

         if (!string.IsNullOrEmpty(text))
         {
            // Trimming can leave nothing, e.g. "   " becomes empty, so emptiness is checked again
            // before the box is written.
            text = text.Trim();
            if (!string.IsNullOrEmpty(text))
            {
               KeyTextBox.Text = text;
               return true;
            }
         }

         return false;
      }

      #region IWizardStep implementation

      /// <summary>
      /// Result of the last text check; ChangeOnlineCondition compares against it so handlers fire
      /// only on a real change.
      /// </summary>
      private bool m_bOnlineActivate = false;
      private bool OnlineActivate
      {
         get
         {
            return m_bOnlineActivate;
         }
      }

      private EventHandler OnCompleteUpdate;
      private void ChangeOnlineCondition(bool on)
      {
         if (on != m_bOnlineActivate)
         {
            m_bOnlineActivate = on;

            if (OnCompleteUpdate != null)
            {
               OnCompleteUpdate(this, EventArgs.Empty);
            }
         }
      }

      StepResult IWizardStep.GetResult()
      {
         return StepResult.None;
      }

      string IWizardStep.GetTitle()
      {
         if (AppHost.GetInstance().Mode == AppMode.Upgrade)
         {
            return "Upgrade key";
         }

         return "Activation key";
      }

      void IWizardStep.FocusInput()
      {
         KeyTextBox.Focus();
      }

      /// <summary>
      /// Returns null, keeping the wizard on this page, when no key remains after cleaning.
      /// Otherwise activation runs synchronously here; on failure its message goes to ErrorStep if
      /// offline activation is not possible, else to OfflineStep.
      /// </summary>
      IWizardStep IWizardStep.GetNextStep()
      {
         string code = GetRemappedCode();
         if (string.IsNullOrEmpty(code))
         {
            return null;
         }

         KeyValuePair<bool, string> result = AppHost.ActivateKey(code);
         if (result.Key)
         {
            return new ActivatedStep();
         }

         if (!AppHost.GetInstance().CanActivateOffline())
         {
            return new ErrorStep(result.Value);
         }

         return new OfflineStep(result.Value);
      }

      bool IWizardStep.CanGoNext()
      {
         return OnlineActivate;
      }

      void IWizardStep.AddCanGoNextChanged(EventHandler handler)
      {
         OnCompleteUpdate += handler;
      }

      void IWizardStep.RemoveCanGoNextChanged(EventHandler handler)
      {
         OnCompleteUpdate -= handler;
      }

      #endregion
   }
}
