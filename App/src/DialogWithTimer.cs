using System.Windows;

/// <summary>
/// Asks to go on with a job that starts by itself when the time runs out: a task dialog whose
/// default button is the confirming one, with the seconds left in the footer. The task dialog
/// here closes on a button only, so the countdown text is shown once and the default answer is
/// what a suppressed dialog returns.
/// </summary>
internal static class DialogWithTimer
{
    public static bool ConfirmExecution(Window owner, string title, string text, string confirmText, int seconds, string cancelText, string countdownFormat)
    {
        var options = new MessageDialog.DialogOptions();
        options.SetOwner(owner);
        options.SetTitle(title);
        options.SetContent(text);
        options.SetFooterText(string.Format(countdownFormat, seconds));
        options.GetButtons().Add(MessageDialog.DialogButton.CreateCommandButton(confirmText));
        options.GetButtons().Add(cancelText);
        return MessageDialog.ShowTaskDialog(options) == 0;
    }
}
