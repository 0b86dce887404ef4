/*
 * A page in a page sequence that, through IChangeNotifier, reports itself as a normal page and has
 * its title and localized text produced by a resource binder call that receives the page itself.
 * Its next page depends on the SecondOption check box, and its index is carried forward to that
 * page. Closing is always allowed, and finished-event handlers are ignored.
 */
using System;
using System.IO;

namespace App.Hints
{
    internal sealed partial class ChoicePage : HostBase, IChangeNotifier
    {
        /// <summary>
        /// Passed unchanged to whichever next page GetNextPage builds.
        /// </summary>
        private readonly int index;

        public ChoicePage(int index)
        {
            this.index = index;
            this.InitializeComponent();
        }

        IItemSource IChangeNotifier.GetPageKind()
        {
            return IItemSource.Normal;
        }

        string IChangeNotifier.GetTitle()
        {
            ResourceBinder binder = ResourceLoader.kzq();
            Stream stream = ResourceLoader.kzr();
            // The binder's result is cast to string, so this call must yield a string or null.
            return (string)binder.lwc(stream, "9*[C72)R<O", new object[] { this }, null, null);
        }

        void IChangeNotifier.Localize()
        {
            ResourceBinder binder = ResourceLoader.kzq();
            Stream stream = ResourceLoader.kzr();
            binder.lwc(stream, "e,qWg2)R<O", new object[] { this }, null, null);
        }

        IChangeNotifier IChangeNotifier.GetNextPage()
        {
            // IsChecked is a nullable bool, so an unchecked or indeterminate (null) box leads to
            // GeneralPage.
            if (SecondOption.IsChecked == true)
            {
                return new DetailsPage(index);
            }
            return new GeneralPage(index);
        }

        bool IChangeNotifier.CanClose()
        {
            return true;
        }

        /// <summary>
        /// Handlers are discarded, so this page never raises a finished notification.
        /// </summary>
        void IChangeNotifier.SubscribeFinished(EventHandler handler)
        {
        }

        void IChangeNotifier.UnsubscribeFinished(EventHandler handler)
        {
        }
    }
}
