/*
 * Hosts a playback panel as a dialog view and reports its outcome to subscribers. The IViewHost
 * members report the dialog mode and a title string, load component content with this instance as
 * argument, say whether a result exists, and manage completion handlers. SetResult runs its work
 * on the UI dispatcher, stores the outcome and raises completion. The close handler does not set a
 * result.
 */
namespace Dashboard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Markup;

    internal sealed partial class PlaybackView : ViewBase, IViewHost
    {
        private Action closeAction;
        private string resultText;
        private EventHandler completed;
        /// <summary>
        /// Null until SetResult runs, and HasValue is what the completion check reports, so a false
        /// result still counts as finished.
        /// </summary>
        private Nullable<bool> result;

        /// <summary>
        /// This view always reports Dialog mode.
        /// </summary>
        ViewMode IViewHost.__n2b7ef3200eade70ed22b6329()
        {
            return ViewMode.Dialog;
        }

        string IViewHost.__na2324ddef4a71005dfbda4a5()
        {
            return ResourceStrings4.GetString(1838853995);
        }

        void IViewHost.__n0bd2b80066e50edcadc0cd81()
        {
            ResourceLoader loader = ComponentLoader.iiv();
            Stream stream = ComponentLoader.iiw();
            // Passes this instance as the only argument and ignores the return value, unlike the
            // similar member below, which casts it to IViewHost.
            loader.hwl(stream, "=R74V-RU8h", new object[] { this }, null, null);
        }

        IViewHost IViewHost.__n8ea1f1b2352f9f5455a79d9a()
        {
            ResourceLoader loader = ComponentLoader.iiv();
            Stream stream = ComponentLoader.iiw();
            return (IViewHost)loader.hwl(stream, "9D9VT-RU8h", new object[] { this }, null, null);
        }

        bool IViewHost.__n26e47c683263f156c92349ec()
        {
            return this.result.HasValue;
        }

        /// <summary>
        /// Handlers added here are raised once per SetResult call, with this view as sender and
        /// empty event arguments.
        /// </summary>
        void IViewHost.__n50e517d6af62b76c31dd92ef(EventHandler handler)
        {
            this.completed += handler;
        }

        void IViewHost.__nf58ba1c40b052c7fcbbfeddd(EventHandler handler)
        {
            this.completed -= handler;
        }

        private void SetResult(bool success, string text)
        {
            // Invoke is synchronous, so the caller blocks until the panel call, the result fields
            // and the completion event have all run on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.playbackPanel.lmw();
                this.result = new Nullable<bool>(success);
                this.resultText = text;
                // The result and text are stored before the event fires, so handlers that read
                // them see the new values.
                if (this.completed != null)
                {
                    this.completed(this, EventArgs.Empty);
                }
            }));
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Closing sets no result, so the completion check stays false unless SetResult ran
            // earlier.
            this.playbackPanel.lmw();
            if (this.closeAction != null)
            {
                this.closeAction();
            }
        }
    }
}
