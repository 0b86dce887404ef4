/*
 * A numbered hint page that implements IChangeNotifier. It returns fixed answers for the source,
 * activation and CanProceed. Its text and its next page come from invoking a ResourceBinder over a
 * stream from ResourceLoader, with the page itself passed as the only argument.
 */
using System;
using System.IO;

namespace App.Hints
{
    internal sealed partial class HintPage : HostBase, IChangeNotifier
    {
        private readonly int _index;
        private EventHandler _changed;

        public HintPage(int index)
        {
            _index = index;
            InitializeComponent();
        }

        IItemSource IChangeNotifier.GetSource()
        {
            return null;
        }

        string IChangeNotifier.GetText()
        {
            ResourceBinder binder = ResourceLoader.GetBinder();
            Stream stream = ResourceLoader.GetStream();
            // The result is cast to string, so the invoked member must return a string or null, or
            // the cast throws.
            return (string)binder.Invoke(stream, "TNsK82)R<O", new object[] { this }, null, null);
        }

        void IChangeNotifier.Activate()
        {
        }

        IChangeNotifier IChangeNotifier.GetNext()
        {
            ResourceBinder binder = ResourceLoader.GetBinder();
            Stream stream = ResourceLoader.GetStream();
            // A null result is passed through unchanged as "no next page".
            return (IChangeNotifier)binder.Invoke(stream, "l<ZD.2)R<O", new object[] { this }, null, null);
        }

        bool IChangeNotifier.CanProceed()
        {
            return true;
        }

        event EventHandler IChangeNotifier.Changed
        {
            add { _changed += value; }
            remove { _changed -= value; }
        }
    }
}
