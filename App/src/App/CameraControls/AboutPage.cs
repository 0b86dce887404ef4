/*
 * An about view built on ViewBase that also answers IClipboardSource with fixed results: a
 * read-only token, one string-table text, a constant true and an empty action, while the copy
 * member throws and both handler members ignore their argument.
 */
using zensaNix;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace App.CameraControls
{
    internal sealed partial class AboutPage : ViewBase, IClipboardSource
    {
        public AboutPage()
        {
            this.InitializeComponent();
        }

        DefaultToken IClipboardSource.__ne84d246cab6abe8db7fdcc73()
        {
            return DefaultToken.ReadOnly;
        }

        string IClipboardSource.__n0a8e4af54f200449c4ace6f8()
        {
            return StringTable.dqn(563236862);
        }

        void IClipboardSource.__ne2d4b67238d5a26b935e3a6a()
        {
        }

        IClipboardSource IClipboardSource.__nb964c55e0d644020838bf7db()
        {
            // Callers reaching this member get NotSupportedException, so the page offers no object
            // of its own for it.
            throw new NotSupportedException();
        }

        bool IClipboardSource.__n70793b4b7ce834212762a6fe()
        {
            return true;
        }

        /// <summary>
        /// The handler is never stored, so it is never raised from this page.
        /// </summary>
        void IClipboardSource.__ne40db05a52828d70db8edc1d(EventHandler handler)
        {
        }

        void IClipboardSource.__ne7cee0cbea1a39a457bd253f(EventHandler handler)
        {
        }
    }
}
