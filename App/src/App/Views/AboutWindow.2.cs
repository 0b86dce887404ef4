/*
 * Backs a WPF window whose markup is loaded by InitializeComponent, after which WPF calls Connect
 * once per connection ID to store each element in its field and attach Click and RequestNavigate
 * handlers. Hyperlink navigation is handled here by launching the URL as a new process. Three
 * button handlers and the two static Open helpers instead pass their arguments as an object array,
 * with a string key, to ResourceLocator.inr().anj. The remaining helpers enumerate the Image
 * children of LayoutGrid, turn a bit test on an item into a Visibility, and hold the model value.
 */
namespace App.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Navigation;

    internal sealed class AboutWindow : Window, IComponentConnector
    {
        internal TextBlock TitleText;
        internal Grid LayoutGrid;
        internal Image StatusImage1;
        internal Image StatusImage2;
        internal Image StatusImage3;
        internal Image StatusImage4;
        internal Image StatusImage5;
        internal Image StatusImage6;
        internal Image StatusImage7;
        internal StackPanel ButtonPanel;
        internal TextBlock VersionText;
        internal Button FirstButton;
        internal Button SecondButton;
        internal Button ThirdButton;
        internal Button FourthButton;
        internal TextBlock CopyrightText;
        internal Hyperlink ProjectLink;
        internal TextBlock LicenseText;
        internal Hyperlink SourceLink;
        internal TextBlock NoticeText;
        /// <summary>
        /// Set before the markup loads, so a second InitializeComponent call returns at once; the
        /// default case in Connect also sets it.
        /// </summary>
        private bool _contentLoaded;
        private aap model;

        /// <summary>
        /// Lazy: LayoutGrid.Children is read only when the sequence is enumerated, so Connect must
        /// have set LayoutGrid by then; non-Image children are skipped and the rest keep their
        /// order in the grid.
        /// </summary>
        private IEnumerable<Image> GetStatusImages()
        {
            foreach (object child in LayoutGrid.Children)
            {
                if (child is Image)
                {
                    yield return (Image)child;
                }
            }
        }

        private aap GetModel()
        {
            return model;
        }

        private void SetModel(aap value)
        {
            model = value;
        }

        /// <summary>
        /// The result of anj is unboxed to bool, so a null result throws NullReferenceException and
        /// a result of any other type throws InvalidCastException.
        /// </summary>
        internal static bool OpenResource(Window owner, abu item, Uri uri)
        {
            return (bool)ResourceLocator.inr().anj(ResourceLocator.ins(), "pu/BZXKAY/", new object[]
            {
                owner,
                item,
                uri
            },
            null, null);
        }

        /// <summary>
        /// Visible when item.jhv() and flags share at least one set bit; values with no common bit,
        /// or flags equal to zero, give Collapsed.
        /// </summary>
        private static Visibility GetVisibility(abu item, cp flags)
        {
            abu current = item;
            if ((current.jhv() & flags) == 0)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Forwards the same way as OpenResource under a different key, with the bool flag in the
        /// middle slot of the argument array.
        /// </summary>
        internal static bool OpenWindow(Window owner, bool flag, Uri uri)
        {
            return (bool)ResourceLocator.inr().anj(ResourceLocator.ins(), "meErgXKAY/", new object[]
            {
                owner,
                flag,
                uri
            },
            null, null);
        }

        /// <summary>
        /// ProjectLink, SourceLink and the unnamed hyperlink of connection 21 all share this
        /// handler.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string url = e.Uri.ToString();
            try
            {
                // Any exception from starting the process is caught and discarded, so a failed
                // launch leaves no trace and the window stays open.
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception)
            {
            }
            // The event is marked handled even after a failed launch, so the routed event goes no
            // further.
            e.Handled = true;
        }

        /// <summary>
        /// Passes the window, the sender and the event args to anj and ignores its return value, as
        /// the other two forwarding handlers do.
        /// </summary>
        private void FirstButton_Click(object sender, RoutedEventArgs e)
        {
            ResourceLocator.inr().anj(ResourceLocator.ins(), "^\\\"\\4XKAY/", new object[]
            {
                this,
                sender,
                e
            },
            null, null);
        }

        private void SecondButton_Click(object sender, RoutedEventArgs e)
        {
            ResourceLocator.inr().anj(ResourceLocator.ins(), "6hdaeXKAY/", new object[]
            {
                this,
                sender,
                e
            },
            null, null);
        }

        private void ThirdButton_Click(object sender, RoutedEventArgs e)
        {
            ResourceLocator.inr().anj(ResourceLocator.ins(), "X7<?rXKAY/", new object[]
            {
                this,
                sender,
                e
            },
            null, null);
        }

        /// <summary>
        /// Application.LoadComponent parses the markup at the relative URI and calls Connect for
        /// each connected element; because the flag is set first, a call made during loading also
        /// returns at once.
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocator = new Uri(StringLookup.egg(-977156099), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Cases 12 to 14 also attach click handlers, and cases 17, 19 and 21 attach the shared
            // navigation handler; FourthButton (15) gets a field but no handler.
            switch (connectionId)
            {
                case 1:
                    TitleText = (TextBlock)target;
                    break;
                case 2:
                    LayoutGrid = (Grid)target;
                    break;
                case 3:
                    StatusImage1 = (Image)target;
                    break;
                case 4:
                    StatusImage2 = (Image)target;
                    break;
                case 5:
                    StatusImage3 = (Image)target;
                    break;
                case 6:
                    StatusImage4 = (Image)target;
                    break;
                case 7:
                    StatusImage5 = (Image)target;
                    break;
                case 8:
                    StatusImage6 = (Image)target;
                    break;
                case 9:
                    StatusImage7 = (Image)target;
                    break;
                case 10:
                    ButtonPanel = (StackPanel)target;
                    break;
                case 11:
                    VersionText = (TextBlock)target;
                    break;
                case 12:
                    FirstButton = (Button)target;
                    FirstButton.Click += new RoutedEventHandler(FirstButton_Click);
                    break;
                case 13:
                    SecondButton = (Button)target;
                    SecondButton.Click += new RoutedEventHandler(SecondButton_Click);
                    break;
                case 14:
                    ThirdButton = (Button)target;
                    ThirdButton.Click += new RoutedEventHandler(ThirdButton_Click);
                    break;
                case 15:
                    FourthButton = (Button)target;
                    break;
                case 16:
                    CopyrightText = (TextBlock)target;
                    break;
                case 17:
                    ProjectLink = (Hyperlink)target;
                    ProjectLink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
                    break;
                case 18:
                    LicenseText = (TextBlock)target;
                    break;
                case 19:
                    SourceLink = (Hyperlink)target;
                    SourceLink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
                    break;
                case 20:
                    NoticeText = (TextBlock)target;
                    break;
                // Connection 21 is wired for navigation only and is stored in no field.
                case 21:
                    ((Hyperlink)target).RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
                    break;
                default:
                    // An unknown ID marks the content as loaded instead of throwing.
                    _contentLoaded = true;
                    break;
            }
        }

        /// <summary>
        /// MatchesImageName looks up the name keyed by Owner.jhr() and compares it with the image's
        /// Name; a key absent from ImageNames throws KeyNotFoundException, and both fields must be
        /// set before the call.
        /// </summary>
        private sealed class ImageFilter
        {
            public Dictionary<aem, string> ImageNames;
            public abu Owner;

            public bool MatchesImageName(Image image)
            {
                return image.Name == this.ImageNames[this.Owner.jhr()];
            }
        }
    }
}
