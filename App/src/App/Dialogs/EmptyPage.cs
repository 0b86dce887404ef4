/*
 * A wizard page that is always ready to advance: it reports the Next state, is always valid and
 * does nothing when shown. Its successor page comes from an Invoker call that receives this page
 * as its only argument.
 */
namespace App.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Markup;

    internal sealed class EmptyPage : ComponentBase, IValidityTracker, IComponentConnector
    {
		private EventHandler validityChanged;

        private bool contentLoaded;

        /// <summary>
        /// Next makes MainWindow.ShowPage show both buttons, with the primary button carrying the
        /// advance caption.
        /// </summary>
        ValidationResult IValidityTracker.GetState()
        {
            return ValidationResult.Next;
        }

        string IValidityTracker.GetTitle()
        {
            return StringTable.huq(-1649349764);
        }

        void IValidityTracker.OnShown()
        {
            return;
        }

        /// <summary>
        /// MainWindow calls this when the primary button is pressed. The cast throws if the invoked
        /// result is not an IValidityTracker, and the window's click handler catches that and shows
        /// the message.
        /// </summary>
        IValidityTracker IValidityTracker.GetNext()
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { this };
            return (IValidityTracker)invoker.ioj(stream, "X;)6V%hB0]", args, null, null);
        }

        bool IValidityTracker.IsValid()
        {
            return true;
        }

        void IValidityTracker.AddValidityChanged(EventHandler handler)
        {
			this.validityChanged += handler;
        }

        void IValidityTracker.RemoveValidityChanged(EventHandler handler)
        {
			this.validityChanged -= handler;
        }

        /// <summary>
        /// The contentLoaded flag makes repeat calls return early, so the markup is loaded at most
        /// once.
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
			{
				return;
            }
            this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.huq(-1649349799), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

		[EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
        {
			// This page binds no named elements, so every connection id only marks the content as
			// loaded.
			this.contentLoaded = true;
		}
    }
}
