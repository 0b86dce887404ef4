/*
 * Wraps a text box and reports through IPanelHost whether it holds content. A pasted string
 * replaces the whole text, and so does clipboard text when the hyperlink is clicked. onChanged
 * works out the present or absent state from Title, stores it in _isValid and notifies listeners
 * only when it flips. Some interface members and a navigate handler hand this panel to a runner
 * along with a resource stream and a key string.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace AnimationEditor
{
	internal sealed partial class ClipboardTextPanel : ViewBase, IPanelHost
	{
		#region Constructor

		public ClipboardTextPanel(int sequence)
		{
			this._sequence = sequence;
			this.InitializeComponent();
            // Routes every paste into InputBox through pasting instead of the default insert.
            DataObject.AddPastingHandler(this.InputBox, new DataObjectPastingEventHandler(this.pasting));
		}

		private void pasting(object sender, DataObjectPastingEventArgs e)
		{
			var extractData = new { e = e }; // anonymous type simpler than class
			// The event is marked handled and the command cancelled, so only PasteData changes the
			// text.
			extractData.e.Handled = true;
			extractData.e.CancelCommand(); // cancel the default paste
			// PasteData treats a null result as empty, so if the data holds no string nothing
			// changes and the beep below sounds.
			var paste = !PasteData(() => { ErrorReporter.TryGetData<string>(extractData.e.SourceDataObject, out string s); return s; });
			if (paste)
				System.Console.Beep();
		}

		#region Title

		string Title
		{
			// Strips four resource strings from the text; content counts as present only if
			// something else remains.
			get => this.InputBox.Text.Replace(ResourceStrings4.GetString(1718413919), string.Empty).Replace(ResourceStrings4.GetString(1718405571), string.Empty).Replace(ResourceStrings4.GetString(1718405579), string.Empty).Replace(ResourceStrings4.GetString(1718404229), string.Empty);
		}

		static string getFromClipbard()
		{
			// Get text from the clipboard
			string output;
			// The success flag is ignored; PasteData copes with a null output.
			ErrorReporter.TryGetClipboardText(out output);
			return output;
		}

		private void hl_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
            ResourceLoader.GetRunner().Run(ResourceLoader.GetStream(), "-ZHZ/]Y2%o", new object[] { this, sender, e }, null, null);
		}
        #endregion

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;
            // licPage is static, so the first click sets the source for every instance and later
            // clicks reuse it.
            if (licPage == null)
            {
                licPage = getFromClipbard;
            }
            if (!PasteData(licPage))
                System.Console.Beep();
        }
        private bool PasteData(Func<string> getString)
        {
            // Text is trimmed, so "  abc \n" pastes as "abc", and whitespace-only input returns
            // false without touching the box.
            string s = (getString() ?? string.Empty).Trim();
            int length = s.Length;
            if (length > 0)
            {
                this.InputBox.Text = s;
                return true;
            }
            return false;
        }

        private void onChanged(object sender, TextChangedEventArgs e)
        {
            this.onSettingsChanged(!string.IsNullOrEmpty(Title));
        }

        private bool isDataValid()
        {
            return this._isValid;
        }

        private void onSettingsChanged(bool setting)
        {
            // Listeners fire only on a real change; the delegate is copied to a local before the
            // null check.
            if (setting != this._isValid)
            {
                this._isValid = setting;
                EventHandler contentChanged = _contentChanged;
                if (contentChanged != null)
                {
                    contentChanged(this, EventArgs.Empty);
                }
            }
        }

        #region IPanelHost

        LoadPriority IPanelHost.GetOwnerTag()
        {
            // This panel always reports Normal.
            return LoadPriority.Normal;
        }

        string IPanelHost.GetResourceText()
        {
            return (string)ResourceLoader.GetRunner().Run(ResourceLoader.GetStream(), ":^+GB]Y2%o", new object[] { this }, null, null);
        }

        void IPanelHost.FocusInput()
        {
            this.InputBox.Focus();
        }

        IPanelHost IPanelHost.GetComponent()
        {
            return (IPanelHost)ResourceLoader.GetRunner().Run(ResourceLoader.GetStream(), ">Ah$a]Y2%o", new object[] { this }, null, null);
        }

        bool IPanelHost.IsContentPresent()
        {
            return this.isDataValid();
        }

        void IPanelHost.AddContentChangedHandler(EventHandler handler)
        {
            this._contentChanged += handler;
        }

        void IPanelHost.RemoveContentChangedHandler(EventHandler handler)
        {
            this._contentChanged -= handler;
        }

        #endregion IPanelHost

        #endregion Constructor

        #region Fields

        private bool _isValid;
        private readonly int _sequence;
        private EventHandler _contentChanged;
        private static Func<string> licPage;
        public static readonly string DefaultText = "";

        #endregion Fields
    }
}
