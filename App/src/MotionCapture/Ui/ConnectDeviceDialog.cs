/*
 * Presents a device serial-number entry step and a read-only XPS report window. DeviceInfo polls
 * its text box on a quarter-second idle timer and waits until the text has stayed unchanged for a
 * full tick. It then validates the text through ValidateDeviceSN and colours the border and
 * message green or red. The result drives mIsButtonEnabled, whose changes reach IRunnableItem
 * subscribers through mStateChanged. Validation, Next and NotifyStateChanged are handed to
 * ResourceHelper's invoker with a string key and an argument array. ViewerWindow.ShowReport opens
 * an XPS file beside the assembly, sizes it against its owner, and routes any failure to the
 * caller's callback.
 */
namespace MotionCapture.Ui
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using System.Windows.Xps.Packaging;

    internal sealed partial class DeviceInfo : ViewBase, IRunnableItem, IComponentConnector
    {
        /// <summary>
        /// Created and started in the constructor; its ticks run at SystemIdle priority on this
        /// control's dispatcher, so validation only runs in idle UI time.
        /// </summary>
        private readonly DispatcherTimer mDispatcherTimer;
        /// <summary>
        /// Last trimmed text the timer saw; a tick that finds different text only stores it here,
        /// so validation waits until the text has stayed the same for one whole tick.
        /// </summary>
        private string mDeviceSN;
        /// <summary>
        /// Last text that was actually validated; a tick finding the same text again does nothing,
        /// which keeps the border, message and button state stable.
        /// </summary>
        private string mDeviceSNText;
        /// <summary>
        /// Read by the host through IRunnableItem.IsButtonEnabled; change it only via
        /// IsButtonEnabled(bool) so subscribers are told.
        /// </summary>
        private bool mIsButtonEnabled;
        private EventHandler mStateChanged;
        internal Border SNBorder;
        internal TextBox SNTextBox;
        internal TextBlock SNErrorTextBlock;
        internal StackPanel mDeviceTypeStackPanel;
        internal RadioButton mDepthSensorKinectRadioButton;
        internal RadioButton mDepthSensorInsightRadioButton;
        internal TextBlock mDepthSensorTextBlock;
        private bool mIsInitialized;

        public DeviceInfo()
        {
            this.InitializeComponent();
            // Ticks every 0.25 s and starts at once, so polling begins as soon as
            // InitializeComponent has connected SNTextBox and the other fields the tick reads.
            mDispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds( 0.25 ),
                DispatcherPriority.SystemIdle,
                new EventHandler(this.DispatcherTimer_Tick), this.Dispatcher);
            mDispatcherTimer.Start();
        }

        /// <summary>
        /// Trimmed box text, with the gray prompt resource string (matched ignoring case) mapped to
        /// empty and any other text passed through TextNormalizer.
        /// </summary>
        private string GetDeviceSN()
        {
            string S = SNTextBox.Text.Trim();
            if (S.Equals(ResourceStrings4.GetString(-2063278703), StringComparison.InvariantCultureIgnoreCase))
            {
                return String.Empty;
            }

            return TextNormalizer.Normalize(S);
        }

        /// <summary>
        /// Example: the user types "AB". The first tick sees "AB" differ from mDeviceSN, stores it
        /// and returns. If the next tick still sees "AB", it is validated and saved in
        /// mDeviceSNText, so later ticks skip it until the text changes.
        /// </summary>
        private void DispatcherTimer_Tick(Object Sender, EventArgs e)
        {
            string S = SNTextBox.Text.Trim();
            // The prompt text counts as empty, so a box showing only the prompt gets the neutral
            // gray state rather than a validation error.
            if (S.Equals(ResourceStrings4.GetString(-2063278703), StringComparison.InvariantCultureIgnoreCase))
            {
                S = String.Empty;
            }

            if (S == mDeviceSNText)
            {
                return;
            }

            if (S != mDeviceSN)
            {
                mDeviceSN = S;
                return;
            }

            // Empty input resets the border to gray, hides the message and disables the button
            // without calling the validator.
            if (S.Length == 0)
            {
                SNBorder.BorderBrush = Brushes.DarkGray;
                SNErrorTextBlock.Visibility = Visibility.Hidden;
                this.IsButtonEnabled(false);
                return;
            }

            string NormalizeSN = TextNormalizer.Normalize(S);
            // Resets the foreground in case the box was still gray from the prompt state.
            SNTextBox.Foreground = Brushes.Black;

            string Error;
            ValidationDetails Details;

            // Validation runs on the normalized text, but the raw trimmed text is what gets
            // recorded below for change detection.
            if (ValidateDeviceSN(NormalizeSN, out Error, out Details) ==
                ValidateDeviceSNResult.Ok)
            {
                SNBorder.BorderBrush = Brushes.Green;
                SNErrorTextBlock.Foreground = Brushes.Green;
                // The validator's message is shown in both outcomes, in green on success.
                SNErrorTextBlock.Text = Error;
                SNErrorTextBlock.Visibility = Visibility.Visible;

                this.IsButtonEnabled(true);
            }
            else
            {
                SNBorder.BorderBrush = Brushes.Red;
                SNErrorTextBlock.Foreground = Brushes.Red;
                SNErrorTextBlock.Text = Error;
                SNErrorTextBlock.Visibility = Visibility.Visible;

                this.IsButtonEnabled(false);
            }

            // Recorded only after a non-empty validation, so the empty branch above runs again on
            // each tick while the box stays empty.
            mDeviceSNText = S;
        }

        private Boolean IsButtonEnabled()
        {
            return mIsButtonEnabled;
        }

        /// <summary>
        /// Raises mStateChanged only when the value actually flips, so repeated validations with
        /// the same result do not re-notify the host.
        /// </summary>
        private void IsButtonEnabled(bool Value)
        {
            if (Value != mIsButtonEnabled)
            {
                mIsButtonEnabled = Value;
                if (this.mStateChanged != null)
                {
                    this.mStateChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Always Updating, so MainWindow keeps both its main button and close button visible while
        /// this step is shown.
        /// </summary>
        ItemState IRunnableItem.State()
        {
            return ItemState.Updating;
        }

        String IRunnableItem.Text()
        {
            return ResourceStrings4.GetString(-2063278594);
        }

        /// <summary>
        /// Delegates to ResourceHelper's invoker, passing this instance as the only argument.
        /// </summary>
        void IRunnableItem.NotifyStateChanged()
        {
            object[] p = new Object[1];
            p[0] = this;
            ResourceHelper.GetInvoker().Invoke(ResourceHelper.GetStream(), ".X<[#/1iJ-", p, null, null);
        }

        /// <summary>
        /// The out values travel in slots 1 and 2 of the argument array and are read back after the
        /// call; if the invoked code leaves them untouched, Error stays null and Details keeps its
        /// default. The returned object is cast directly to ValidateDeviceSNResult.
        /// </summary>
        private static ValidateDeviceSNResult ValidateDeviceSN(String S, out String Error,
            out ValidationDetails Details)
        {
            Error = null;
            Details = default(ValidationDetails);
            Object[] p = new Object[3];
            p[0] = S;
            p[1] = Error;
            p[2] = Details;
            Object Result = ResourceHelper.GetInvoker().Invoke(ResourceHelper.GetStream(), "4*3,//1iJ-", p, null, null);
            Error = (String) p[1];
            Details = (ValidationDetails) p[2];
            return (ValidateDeviceSNResult) Result;
        }

        /// <summary>
        /// The successor comes from the invoker; MainWindow.ChangeUpdater beeps and keeps this step
        /// if it is null.
        /// </summary>
        IRunnableItem IRunnableItem.Next()
        {
            object[] p = new Object[1];
            p[0] = this;
            return (IRunnableItem) ResourceHelper.GetInvoker().Invoke(ResourceHelper.GetStream(), "-?1[l/1iJ-", p, null, null);
        }

        Boolean IRunnableItem.IsButtonEnabled()
        {
            return this.IsButtonEnabled();
        }

        /// <summary>
        /// Backs the StateChanged subscription that MainWindow attaches and detaches as steps
        /// change.
        /// </summary>
        void IRunnableItem.AddStateChanged(EventHandler Value)
        {
            mStateChanged += Value;
        }

        void IRunnableItem.RemoveStateChanged(EventHandler Value)
        {
            mStateChanged -= Value;
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (mIsInitialized)
            {
                return;
            }

            mIsInitialized = true;
            Uri resourceLocator = new Uri(
                ResourceStrings4.GetString(-2063278638),
                UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void IComponentConnector.Connect(int ConnectionId, Object target)
        {
            // LoadComponent calls this once per connection id; each id binds one field or wires
            // handlers, so the ids must match the XAML.
            switch (ConnectionId)
            {
                case 1:

                    SNBorder = (Border) target;
                    return;

                case 2:

                    SNTextBox = (TextBox) target;

                    // Focus clears the gray prompt so the user types into an empty box; only the
                    // exact prompt text is cleared here, case-sensitively, unlike the tick's
                    // case-insensitive check.
                    SNTextBox.GotFocus += (Object sender, RoutedEventArgs e) =>
                    {
                        if (SNTextBox.Text == ResourceStrings4.GetString(-2063278703))
                        {
                            SNTextBox.Foreground = Brushes.Black;
                            SNTextBox.Text = String.Empty;
                        }
                    };

                    // Leaving a blank or whitespace-only box puts the gray prompt back, which the
                    // tick then treats as empty.
                    SNTextBox.LostFocus += (Object sender, RoutedEventArgs e) =>
                    {
                        if (SNTextBox.Text.Trim().Length == 0)
                        {
                            SNTextBox.Foreground = Brushes.DarkGray;
                            SNTextBox.Text = ResourceStrings4.GetString(-2063278703);
                        }
                    };

                    return;

                case 3:

                    ((Hyperlink) target).Click += (Object sender, RoutedEventArgs e) =>
                    {
                        string Text;

                        // Fills the box from LinkTargetProvider when it yields non-blank text.
                        // Setting mDeviceSN to the same text first lets the direct tick call skip
                        // the one-tick wait and validate at once, unless that text was already the
                        // last one validated.
                        if (LinkTargetProvider.TryGetText(out Text))
                        {
                            Text = (Text ?? String.Empty).Trim();
                            if (!String.IsNullOrEmpty(Text))
                            {
                                this.SNTextBox.Text = Text;
                                this.mDeviceSN = Text;
                                this.DispatcherTimer_Tick(this, EventArgs.Empty);
                            }
                        }
                    };

                    return;

                case 4:

                    SNErrorTextBlock = (TextBlock) target;
                    return;

                case 5:

                    mDeviceTypeStackPanel = (StackPanel) target;
                    return;

                case 6:

                    mDepthSensorKinectRadioButton = (RadioButton) target;
                    return;

                case 7:

                    mDepthSensorInsightRadioButton = (RadioButton) target;
                    return;

                case 8:

                    mDepthSensorTextBlock = (TextBlock) target;
                    return;

                case 9:

                    ((Hyperlink) target).Click += (Object sender, RoutedEventArgs e) =>
                    {
                        // Opens the target named by a resource string through ExternalLauncher.
                        ExternalLauncher.Open(ResourceStrings4.GetString(-2063320792));
                    };

                    return;
            }

            mIsInitialized = true;
        }
    }

    public sealed class ViewerWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Stores the caller's error callback from ShowReport for later navigation errors; null
        /// means those errors are dropped.
        /// </summary>
        private Action<Exception> mExceptionWhileViewing;
        internal DocumentViewer mViewer;
        private bool mIsInitialized;

        /// <summary>
        /// Exceptions from building, loading or showing the window are caught and passed to
        /// ExceptionWhileViewing, or ignored when it is null.
        /// </summary>
        public static void ShowReport(
            Window Owner,
            String Title,
            Boolean FitToSize,
            Action<Exception> ExceptionWhileViewing)
        {
            try
            {
                ViewerWindow viewerWindow = new ViewerWindow();
                viewerWindow.Owner = Owner;
                ViewerWindow viewerWindow1 = viewerWindow;
                Action<Exception> exceptionWhileViewing = ExceptionWhileViewing;
                viewerWindow.mExceptionWhileViewing = exceptionWhileViewing;
                if (!String.IsNullOrEmpty(Title))
                    ((Window) viewerWindow1).Title = Title;
                string path1 = new Uri(typeof(ViewerWindow).Assembly.CodeBase).LocalPath;
                string path2 = System.IO.Path.GetDirectoryName(path1);
                // The path is the assembly's directory, then a resource-named subfolder, then
                // Title plus a resource suffix; Title is used even when empty, in which case the
                // window keeps its XAML title.
                string reportPath = System.IO.Path.Combine(System.IO.Path.Combine(path2, ResourceStrings4.GetString(-2063294534)), Title + ResourceStrings4.GetString(-2063294539));
                // The package stays open while the viewer shows its pages and is disposed only
                // when the window closes.
                XpsDocument xpsDocument = new XpsDocument(reportPath, System.IO.FileAccess.Read);

                // If attaching the document fails, the package is disposed here before the
                // exception reaches the outer catch.
                try
                {
                    viewerWindow1.mViewer.Document = xpsDocument.GetFixedDocumentSequence() as IDocumentPaginatorSource;
                    viewerWindow1.Closed += (object sender, EventArgs e) => ((System.IDisposable) xpsDocument).Dispose();
                }
                catch
                {
                    ((System.IDisposable) xpsDocument).Dispose();
                    throw;
                }

                // Grows the window to at least 90% of the owner's current size without shrinking
                // it below its declared size: an owner 1200 wide with a declared Width of 800
                // gives 1080.
                viewerWindow1.Width = Math.Max(((FrameworkElement) viewerWindow1).Width,
                    ((Window) Owner).ActualWidth * 0.9);
                viewerWindow1.Height = Math.Max(((FrameworkElement) viewerWindow1).Height,
                    ((Window) Owner).ActualHeight * 0.9);

                // Fitting happens after Show, once the viewer has a size; without FitToSize the
                // page width is fitted only this once.
                viewerWindow1.Show();
                viewerWindow1.mViewer.Focus();
                viewerWindow1.mViewer.FitToWidth();

                if (!FitToSize)
                {
                    return;
                }

                // FitToSize applies a style found by resource key, so a missing key throws into
                // the outer catch. It also refits the page on every resize.
                viewerWindow1.mViewer.Style = (Style) viewerWindow1.FindResource(ResourceStrings4.GetString(-2063294592));

                viewerWindow1.mViewer.SizeChanged +=
                    (SizeChangedEventHandler) ((object sender, SizeChangedEventArgs e) =>
                    {
                        DocumentViewer documentViewer = (DocumentViewer) sender;
                        documentViewer.FitToWidth();
                    });
            }
            catch (Exception ex)
            {
                if (ExceptionWhileViewing == null)
                    return;

                ExceptionWhileViewing(ex);
            }
        }

        /// <summary>
        /// Opens the requested link with Process.Start and reports failures to the stored callback.
        /// </summary>
        private void Hyperlink_RequestNavigate(
            object sender,
            RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.ToString());

            }
            catch (Exception ex)
            {
                if (mExceptionWhileViewing == null)
                    return;

                mExceptionWhileViewing(ex);
            }
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (mIsInitialized)
            {
                return;
            }

            mIsInitialized = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-2063294571),
                UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int ConnectionId, object target)
        {
            // Only connection id 1, the viewer, is bound.
            int connectionId = ConnectionId;
            if (connectionId == 1)
            {
                this.mViewer = (DocumentViewer) target;
                return;
            }

            mIsInitialized = true;
        }
    }
}
