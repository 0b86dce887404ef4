namespace ActorWardrobe
{
    using zensaNix;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Navigation;

    internal sealed class ClipboardTextPage : PageBase, IPageHost, IComponentConnector
    {
        private readonly int expectedLength;
        private bool hasText;
        private EventHandler stateChanged;
        public static readonly string PasteFormatKey = StringLookup.cpr(-2113544795);
        internal TextBox textBox;
        private bool contentLoaded;

        public ClipboardTextPage(int expectedLength)
        {
            this.expectedLength = expectedLength;
            this.InitializeComponent();
            DataObject.AddPastingHandler(this.textBox, new DataObjectPastingEventHandler(this.OnPasting));
        }

        string IPageHost.GetResourceText() => 
            (string)ScriptResources.kke().cwx(ScriptResources.kkf(), "N5M<`Unsrd", new object[] { this });

        void IPageHost.FocusInput()
        {
            this.textBox.Focus();
        }

        void IPageHost.RemoveStateChanged(EventHandler handler)
        {
            this.stateChanged -= handler;
        }

        PageState IPageHost.GetPageState() =>
            PageState.None;

        IPageHost IPageHost.GetParentPage() =>
            (IPageHost)ScriptResources.kke().cwx(ScriptResources.kkf(), "U<fL-Unsrd", new object[] { this });

        bool IPageHost.IsCommitAllowed() => 
            this.GetHasText();

        void IPageHost.AddStateChanged(EventHandler handler)
        {
            this.stateChanged += handler;
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((Hyperlink)target).RequestNavigate += new RequestNavigateEventHandler(this.OnLinkRequestNavigate);
                    break;

                case 2:
                    ((Hyperlink)target).RequestNavigate += new RequestNavigateEventHandler(this.uom);
                    break;

                case 3:
                    ((Hyperlink)target).RequestNavigate += new RequestNavigateEventHandler(this.OnPasteLinkRequestNavigate);
                    break;

                case 4:
                    this.textBox = (TextBox)target;
                    this.textBox.TextChanged += new TextChangedEventHandler(this.OnTextChanged);
                    break;

                default:
                    this.contentLoaded = true;
                    break;
            }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs args)
        {
            args.Handled = true;
            args.CancelCommand();
            if (!this.TryApplyText(() =>
            {
                ClipboardHelper.TryGetCustomData<string>(args.SourceDataObject, out string pasted);
                return pasted;
            }))
            {
                Console.Beep();
            }
        }

        private string GetCleanedText()
        {
            string str = this.textBox.Text.Replace(StringLookup.cpr(-2113578676), string.Empty).Replace(StringLookup.cpr(-2113599851), string.Empty).Replace(StringLookup.cpr(-2113599660), string.Empty).Replace(StringLookup.cpr(-2113599802), string.Empty);
            return str;
        }

        private void OnLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            object[] arguments = new object[] { this, sender, e };
            ScriptResources.kke().dcs(ScriptResources.kkf(), "!6Ut0Unsrd", arguments);
        }

        private void OnPasteLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;
            Func<string> paste = () =>
            {
                string text;
                ClipboardHelper.TryGetText(out text);
                return text;
            };
            if (!this.TryApplyText(paste))
            {
                Console.Beep();
            }
        }

        private bool TryApplyText(Func<string> paste)
        {
            string str = (paste() ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(str))
            {
                this.textBox.Text = str;
                return true;
            }
            return false;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            string text = this.GetCleanedText();
            this.SetHasText(!string.IsNullOrEmpty(text));
        }

        private bool GetHasText() => 
            this.hasText;

        private void SetHasText(bool value)
        {
            if (value != this.hasText)
            {
                this.hasText = value;
                if (this.stateChanged != null)
                {
                    this.stateChanged(this, EventArgs.Empty);
                }
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(StringLookup.cpr(-2113536355), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }
    }
}
