// Stand-in for the TaskDialogInterop library (the Windows task dialog): it shows no native dialog
// and reports the default button as the one chosen.
using System.Windows;

namespace TaskDialogInterop
{
    public enum TaskDialogCommonButtons
    {
        None
    }

    public enum VistaTaskDialogIcon
    {
        None,
        Warning,
        Error,
        Information,
        Shield
    }

    public enum VistaTaskDialogNotification
    {
        HyperlinkClicked,
        DialogConstructed
    }

    public sealed class VistaTaskDialogNotificationArgs
    {
        public VistaTaskDialogNotification Notification { get; set; }
        public string Hyperlink { get; set; }
    }

    public interface IActiveTaskDialog
    {
        void SetButtonEnabledState(int buttonIndex, bool enabled);
        void SetCommandButtonEnabledState(int buttonIndex, bool enabled);
    }

    public delegate bool TaskDialogCallback(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData);

    public sealed class TaskDialogOptions
    {
        public Window Owner;
        public string Title;
        public string MainInstruction;
        public string Content;
        public string FooterText;
        public VistaTaskDialogIcon MainIcon;
        public VistaTaskDialogIcon FooterIcon;
        public bool AllowDialogCancellation;
        public TaskDialogCommonButtons CommonButtons;
        public string[] CommandButtons;
        public string[] CustomButtons;
        public int? DefaultButtonIndex;
        public TaskDialogCallback Callback;
        public object CallbackData;
    }

    public sealed class TaskDialogResult
    {
        public int? CustomButtonResult { get; internal set; }
        public int? CommandButtonResult { get; internal set; }
    }

    public static class TaskDialog
    {
        public static TaskDialogResult Show(TaskDialogOptions options)
        {
            var result = new TaskDialogResult();
            if (options.CommandButtons != null && options.CommandButtons.Length > 0)
                result.CommandButtonResult = options.DefaultButtonIndex;
            else if (options.CustomButtons != null && options.CustomButtons.Length > 0)
                result.CustomButtonResult = options.DefaultButtonIndex;
            return result;
        }
    }
}
