/*
 * The final wizard page. It reports Finished, is always valid and rejects GetNext with
 * NotSupportedException. When the window shows it, OnShown passes the page to an Invoker call.
 * Connect binds the logo image and four text blocks from its markup. Validity subscriptions are
 * accepted and dropped, so this page never stores or calls a handler.
 */
namespace App.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    internal sealed class ImagePage : ComponentBase, IValidityTracker, IComponentConnector
    {
		internal Image logoImage;

		internal TextBlock headerText;

		internal TextBlock subtitleText;

		internal TextBlock versionText;

		internal TextBlock copyrightText;

		private bool contentLoaded;

		/// <summary>
		/// Finished makes MainWindow record the Finished view, show the primary button with its
		/// closing caption and hide the secondary button. A later primary click then closes the
		/// window.
		/// </summary>
		ValidationResult IValidityTracker.GetState()
		{
			return ValidationResult.Finished;
		}

		string IValidityTracker.GetTitle()
        {
            return StringTable.huq(-1649349894);
        }

		/// <summary>
		/// MainWindow.ShowPage calls this as its last step, after the content, title and buttons
		/// are set.
		/// </summary>
		void IValidityTracker.OnShown()
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { this };
            invoker.ioj(stream, "%kJ5%%hB0]", args, null, null);
        }

		/// <summary>
		/// MainWindow requests a successor only for pages that are neither Finished nor Failed, so
		/// its primary button never reaches this.
		/// </summary>
		IValidityTracker IValidityTracker.GetNext()
		{
			throw new NotSupportedException();
		}

		bool IValidityTracker.IsValid()
		{
			return true;
		}

		/// <summary>
		/// Handlers are discarded, so MainWindow's subscription has no effect for this page.
		/// </summary>
		void IValidityTracker.AddValidityChanged(EventHandler handler)
        {
		}

		void IValidityTracker.RemoveValidityChanged(EventHandler handler)
        {
		}

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
			{
				return;
            }
            this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.huq(-1649349908), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

		[EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
        {
			// Ids 1 to 5 bind the image and the four text blocks in markup order. Any other id
			// only marks the content as loaded.
			int num = connectionId;
			switch (num)
			{
				default:
				{
					this.contentLoaded = true;
					break;
				}

				case 1:
				{
					this.logoImage = (Image)target;
					break;
				}

				case 2:
				{
					this.headerText = (TextBlock)target;
					break;
				}

				case 3:
				{
					this.subtitleText = (TextBlock)target;
					break;
				}

				case 4:
				{
					this.versionText = (TextBlock)target;
					break;
				}

				case 5:
				{
					this.copyrightText = (TextBlock)target;
					break;
				}
			}
		}
	}
}
