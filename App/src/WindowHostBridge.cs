using System;
using System.Windows;

/// <summary>
/// Implements the <see cref="IProjectStorage" /> for a window.
/// </summary>
/// <seealso cref="IProjectStorage" />
internal sealed class WindowHostBridge : IProjectStorage
{
    /// <summary>
    /// The window.
    /// </summary>
    private readonly Window window;

    /// <summary>
    /// The flags.
    /// </summary>
    private readonly int flags;

    /// <summary>
    /// Whether this instance is ready.
    /// </summary>
    private bool ready;

    /// <summary>
    /// Initializes a new instance of the <see cref="WindowHostBridge"/> class.
    /// </summary>
    /// <param name="window">The window.</param>
    /// <param name="flags">The flags.</param>
    /// <exception cref="ArgumentNullException">Argument cannot be <c>null</c>.</exception>
    public WindowHostBridge(Window window, int flags)
    {
        // The window is required because every dialog and title change is shown over it.
        if (window == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194638461));
        }

        this.window = window;
        this.flags = flags;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is ready.
    /// </summary>
    /// <returns><c>true</c> if this instance is ready; otherwise, <c>false</c>.</returns>
    public bool IsReady() => this.ready;

    /// <summary>
    /// Sets a value indicating whether this instance is ready.
    /// </summary>
    /// <param name="value"><c>true</c> if this instance is ready; otherwise, <c>false</c>.</param>
    public void SetReady(bool value)
    {
        this.ready = value;
    }

    /// <summary>
    /// Opens the given report.
    /// </summary>
    /// <param name="report">The report.</param>
    /// <returns>The result.</returns>
    bool IProjectStorage.Open(ErrorReport report)
    {
        // Slot 0 is always this bridge and the following slots hold the arguments in parameter
        // order; the invoked member depends on that layout.
        object[] args = new object[2];
        args[0] = this;
        args[1] = report;
        // The result is unboxed to bool, so a null or non-bool result throws InvalidCastException.
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "TXVA=Yd(Lk", args);
    }

    /// <summary>
    /// Checks whether the given item exists.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>The result.</returns>
    bool IProjectStorage.Exists(string path)
    {
        object[] args = new object[2];
        args[0] = this;
        args[1] = path;
        // The result is unboxed to bool, so a null or non-bool result throws InvalidCastException.
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "(q6r_Yd(LM", args);
    }

    /// <summary>
    /// Deletes the given item.
    /// </summary>
    /// <param name="path">The path.</param>
    void IProjectStorage.Delete(string path)
    {
        object[] args = new object[2];
        args[0] = this;
        args[1] = path;
        // Nothing is returned here, so the outcome of the delete reaches the caller only through
        // an exception.
        ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "FLS]fYd(LR", args);
    }

    /// <summary>
    /// Validates the given values.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="location">The location.</param>
    /// <param name="description">The description.</param>
    /// <param name="keys">The keys.</param>
    /// <param name="values">The values.</param>
    /// <returns>The <c>bool?</c>.</returns>
    bool? IProjectStorage.Validate(string name, string location, string description, string[] keys, string[] values)
    {
        // Six slots: this bridge, then name, location, description, keys and values in that order.
        object[] args = new object[6];
        args[0] = this;
        args[1] = name;
        args[2] = location;
        args[3] = description;
        args[4] = keys;
        args[5] = values;
        // Casting to bool? lets a null result come through as null, so the caller gets true, false
        // or null.
        return (bool?)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "]skGZYd(LY", args);
    }

    /// <summary>
    /// Determines whether this instance is connected.
    /// </summary>
    /// <returns>The <see cref="bool"/>.</returns>
    bool IProjectStorage.IsConnected()
    {
        object[] args = new object[1];
        args[0] = this;
        // Only the bridge itself is passed, so the answer can depend only on this instance.
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "OLM[-Yd(Lc", args);
    }

    /// <summary>
    /// Shows an error message over the window.
    /// </summary>
    private sealed class MessageContext
    {
        /// <summary>
        /// The owner.
        /// </summary>
        public WindowHostBridge owner;

        /// <summary>
        /// The message.
        /// </summary>
        public string messageText;

        /// <summary>
        /// Shows the message.
        /// </summary>
        internal void ShowMessage()
        {
            // The error is owned by the bridge's window so it shows over that window.
            MessageDialog.ShowError(this.owner.window, ResourceStrings4.GetString(-194638465), this.messageText);
        }
    }

    /// <summary>
    /// Shows a task dialog.
    /// </summary>
    private sealed class IntResultContext
    {
        /// <summary>
        /// The dialog options.
        /// </summary>
        public MessageDialog.DialogOptions source;

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>The chosen index, if any.</returns>
        internal int? GetOptionalIndex()
        {
            return MessageDialog.ShowTaskDialog(this.source);
        }
    }

    /// <summary>
    /// Shows a report dialog over the window.
    /// </summary>
    private sealed class WindowDialogContext
    {
        /// <summary>
        /// The owner.
        /// </summary>
        public WindowHostBridge owner;

        /// <summary>
        /// The report.
        /// </summary>
        public ErrorReport descriptor;

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>The result.</returns>
        internal bool ShowWindowDialog()
        {
            // The owner's flags are passed along with the window and report.
            return App.Views.dje_zP3ECRF7RBS8PUKQFQ9CR5873TQPSAHQKPS_ejd.EvaluateScript(this.owner.window, this.descriptor, this.owner.flags);
        }
    }

    /// <summary>
    /// Sets the window title.
    /// </summary>
    private sealed class WindowTextContext
    {
        /// <summary>
        /// The owner.
        /// </summary>
        public WindowHostBridge owner;

        /// <summary>
        /// The title.
        /// </summary>
        public string title;

        /// <summary>
        /// Tries to set the title.
        /// </summary>
        /// <returns>The result.</returns>
        internal bool TrySetTitle()
        {
            return App.Views.WindowTitleSetter.ahub(this.owner.window, this.title);
        }
    }
}
