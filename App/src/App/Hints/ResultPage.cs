/*
 * The closing page of a page sequence, marked Final through IChangeNotifier. Its title comes from
 * a numeric string lookup, while its localization uses the same resource binder call pattern as
 * the other pages. It has no successor, always allows closing and ignores finished-event handlers.
 */
using System;
using System.IO;

namespace App.Hints
{
    internal sealed partial class ResultPage : HostBase, IChangeNotifier
    {
        private readonly int index;

        public ResultPage(int index)
        {
            this.index = index;
            this.InitializeComponent();
        }

        IItemSource IChangeNotifier.GetPageKind()
        {
            return IItemSource.Final;
        }

        string IChangeNotifier.GetTitle()
        {
            // Unlike Localize, the title is fetched directly by key and not through the binder.
            return LookupStrings.kbz(-912028529);
        }

        void IChangeNotifier.Localize()
        {
            ResourceBinder binder = ResourceLoader.kzq();
            Stream stream = ResourceLoader.kzr();
            binder.lwc(stream, "VEd(!2)R<O", new object[] { this }, null, null);
        }

        IChangeNotifier IChangeNotifier.GetNextPage()
        {
            // A Final page has no successor, so every call throws.
            throw new NotSupportedException();
        }

        bool IChangeNotifier.CanClose()
        {
            return true;
        }

        void IChangeNotifier.SubscribeFinished(EventHandler handler)
        {
        }

        void IChangeNotifier.UnsubscribeFinished(EventHandler handler)
        {
        }
    }
}
