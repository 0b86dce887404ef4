/*
 * Wizard-style page that loads its markup and shows a caller-supplied title above three radio
 * options, a description, a note and a hyperlink. Through IPageHost it reports a fixed title and a
 * default state, always allows moving on, and never raises change events. Showing the page and
 * choosing the next page are both handed to an Invoker from ResourceAccess, which receives this
 * page as its only argument.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace App.Ui
{
    internal sealed partial class ChoicePage : PageBase, IComponentConnector, IPageHost
    {
        private readonly int pageId;

        internal Image iconImage;
        internal TextBlock titleText;
        internal RadioButton firstOption;
        internal RadioButton secondOption;
        internal RadioButton thirdOption;
        internal TextBlock descriptionText;
        internal TextBlock noteText;
        private bool contentLoaded;

        /// <summary>
        /// Runs after the chained parameterless constructor, so titleText must already be connected
        /// by then; the given title replaces any text the markup set.
        /// </summary>
        internal ChoicePage(string title, int pageId) : this()
        {
            this.pageId = pageId;
            titleText.Text = title;
        }

        PageState IPageHost.GetState()
        {
            return default(PageState);
        }

        string IPageHost.GetTitle()
        {
            return LookupStrings.Get(-1053668264);
        }

        void IPageHost.OnShow()
        {
            Invoker invoker = ResourceAccess.GetInvoker();
            Stream stream = ResourceAccess.GetStream();
            // The invoker gets the resource stream and this page, and its return value is
            // discarded.
            invoker.Invoke(stream, "Dh(JR9heDZ", new object[] { this }, null, null);
        }

        IPageHost IPageHost.GetNext()
        {
            Invoker invoker = ResourceAccess.GetInvoker();
            Stream stream = ResourceAccess.GetStream();
            // The next page is whatever the invoker returns for this page, cast to IPageHost; a
            // result of any other type throws InvalidCastException.
            return (IPageHost)invoker.Invoke(stream, "!es?@9heDZ", new object[] { this }, null, null);
        }

        bool IPageHost.CanGoNext()
        {
            return true;
        }

        /// <summary>
        /// Handlers are neither stored nor raised, so subscribers never hear of changes from this
        /// page.
        /// </summary>
        void IPageHost.AddChangedHandler(EventHandler handler)
        {
        }

        void IPageHost.RemoveChangedHandler(EventHandler handler)
        {
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(LookupStrings.Get(-1053668573), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Called as the markup loads; ids 1 to 7 fill the element fields above.
            switch (connectionId)
            {
                case 1:
                    iconImage = (Image)target;
                    return;
                case 2:
                    titleText = (TextBlock)target;
                    return;
                case 3:
                    firstOption = (RadioButton)target;
                    return;
                case 4:
                    secondOption = (RadioButton)target;
                    return;
                case 5:
                    thirdOption = (RadioButton)target;
                    return;
                case 6:
                    descriptionText = (TextBlock)target;
                    return;
                case 7:
                    noteText = (TextBlock)target;
                    return;
                case 8:
                    ((Hyperlink)target).RequestNavigate += new RequestNavigateEventHandler(OnRequestNavigate);
                    return;
            }
            // Any id outside 1 to 8 sets contentLoaded, so a later InitializeComponent call
            // returns at once.
            contentLoaded = true;
        }
    }
}
