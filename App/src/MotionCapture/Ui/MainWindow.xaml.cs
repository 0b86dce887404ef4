/*
 * Runs a step-by-step flow of IRunnableItem steps in one window. The current step sits in an
 * overlay panel, its Text fills the header, and its State decides which buttons appear and what
 * the main button says. Clicking the main button asks the step for its successor through Next and
 * swaps it in with ChangeUpdater. The step's StateChanged event keeps the button's enabled state
 * in sync, or auto-advances a finished step. A Stuck or Fail step is recorded in mUpdaterState,
 * and a further click closes the window. The static Show methods hand dialogs to ResourceHelper's
 * invoker with the owner window.
 */
namespace MotionCapture.Ui
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;

    internal sealed partial class MainWindow : Window, IComponentConnector
    {
        private UserControl mOverlayPanel;
        /// <summary>
        /// Current step, set only by ChangeUpdater; it must be set before the main button is
        /// clicked, since Button_Click dereferences it.
        /// </summary>
        private IRunnableItem mUpdater;
        internal TextBlock mTextBlock;
        internal Grid mGrid;
        internal Image mImage;
        internal Button UpdaterButton;
        internal Button mCloseButton;
        private bool mIsInitialized;
        /// <summary>
        /// Only ever set to Stuck or Fail by ChangeUpdater; otherwise it keeps its default value.
        /// </summary>
        private UpdaterState mUpdaterState;

        /// <summary>
        /// Each Show method packs its arguments into an array for ResourceHelper's invoker and
        /// casts the returned object to the declared result type.
        /// </summary>
        internal static bool ShowConnectDeviceDialog(Window Owner)
        {
            Object[] p = new Object[1];
            p[0] = Owner;
            return (Boolean)ResourceHelper.GetInvoker().Invoke(ResourceHelper.GetStream(),
                "F!!%g/1iJ-",
                p, null, null);
        }

        internal static bool ShowProfileDialog(Window Owner, RunOptions aOptions)
        {
            Object[] p = new Object[2];
            p[0] = Owner;
            p[1] = aOptions;
            return (Boolean)ResourceHelper.GetInvoker().Invoke(ResourceHelper.GetStream(),
                "2\\@\\r/1iJ-",
                p, null, null);
        }

        internal static bool ShowImportTakeDialog(Window Owner)
        {
            Object[] p = new Object[1];
            p[0] = Owner;
            return (Boolean)ResourceHelper.GetInvoker().Invoke(ResourceHelper.GetStream(),
                "Jf$-o/1iJ-",
                p, null, null);
        }

        internal static UpdaterState ShowAddSourceDialog(Window Owner)
        {
            Object[] p = new Object[1];
            p[0] = Owner;
            return (UpdaterState)ResourceHelper.GetInvoker().Invoke(ResourceHelper.GetStream(),
                "XV3?@/1iJ-",
                p, null, null);
        }

        public UpdaterState GetUpdaterState()
        {
            return this.mUpdaterState;
        }

        private void SetUpdaterState(UpdaterState Value)
        {
            mUpdaterState = Value;
        }

        private void Button_Click(object Sender, RoutedEventArgs e)
        {
            // On a Stuck or Fail step the main button acts as close; ChangeUpdater sets its
            // caption for that and hides the close button.
            if (Updater().State() == ItemState.Stuck || Updater().State() == ItemState.Fail)
            {
                this.Close();
                return;
            }

            try
            {
                // The wait cursor covers the Next call, and both the success and error paths clear
                // it again.
                Mouse.OverrideCursor = Cursors.Wait;
                this.ChangeUpdater(Updater().Next());
                Mouse.OverrideCursor = null;
            }
            catch (Exception Ex)
            {
                // Walks to the innermost exception so the dialog shows the root message rather
                // than a wrapper's.
                while (Ex.InnerException != null)
                {
                    Ex = Ex.InnerException;
                }

                Mouse.OverrideCursor = null;
                DialogService.ShowError(ResourceStrings4.GetString(-2063278107), Ex.Message);
            }
        }

        private IRunnableItem Updater()
        {
            return this.mUpdater;
        }

        private void ChangeUpdater(IRunnableItem Value)
        {
            // A null successor is refused with a beep, leaving the current step, its handler and
            // the buttons unchanged.
            if (Value == null)
            {
                System.Console.Beep();
                return;
            }

            // The old step is detached first so its later state changes can no longer drive this
            // window.
            if (mUpdater != null)
            {
                mUpdater.RemoveStateChanged(Updater_StateChanged);
            }

            mUpdater = Value;

            mUpdater.AddStateChanged(Updater_StateChanged);

            // The step object itself becomes the overlay content.
            mOverlayPanel.Content = mUpdater;

            mTextBlock.Text = mUpdater.Text();

            UpdaterButton.IsEnabled = mUpdater.IsButtonEnabled();

            switch (mUpdater.State())
            {
                case ItemState.Updating:

                    UpdaterButton.Visibility = Visibility.Visible;
                    UpdaterButton.Content = ResourceStrings4.GetString(-2063278095);
                    mCloseButton.Visibility = Visibility.Visible;

                    break;

                case ItemState.Stuck:

                    this.SetUpdaterState(UpdaterState.Stuck);
                    UpdaterButton.Visibility = Visibility.Visible;
                    UpdaterButton.Content = ResourceStrings4.GetString(-2063278130);
                    mCloseButton.Visibility = Visibility.Collapsed;

                    break;

                case ItemState.Fail:

                    this.SetUpdaterState(UpdaterState.Fail);
                    UpdaterButton.Visibility = Visibility.Visible;
                    UpdaterButton.Content = ResourceStrings4.GetString(-2063278119);
                    mCloseButton.Visibility = Visibility.Collapsed;

                    break;

                case ItemState.Done:

                    UpdaterButton.Visibility = Visibility.Collapsed;
                    mCloseButton.Visibility = Visibility.Visible;

                    break;

                default:

                    // Any other state throws, after the new step is already installed and
                    // subscribed.
                    throw new NotSupportedException();
            }

            // The step is told last, after the window has been updated for it.
            mUpdater.NotifyStateChanged();
        }

        /// <summary>
        /// A Done step with its button enabled advances at once, as if clicked; otherwise the main
        /// button just mirrors the step's enabled flag.
        /// </summary>
        private void Updater_StateChanged(object Sender, EventArgs e)
        {
            if (Updater().State() == ItemState.Done)
            {
                if (Updater().IsButtonEnabled())
                {
                    Button_Click(UpdaterButton, new RoutedEventArgs());
                }

                return;
            }

            UpdaterButton.IsEnabled = Updater().IsButtonEnabled();
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (mIsInitialized)
            {
                return;
            }

            mIsInitialized = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-2063278123), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int ConnectionId, object target)
        {
            // Binds the fields for each connection id; only the main button gets a Click handler
            // here.
            switch (ConnectionId)
            {
                case 1:

                    mTextBlock = (TextBlock) target;
                    return;

                case 2:

                    mGrid = (Grid) target;
                    return;

                case 3:

                    mImage = (Image) target;
                    return;

                case 4:

                    mOverlayPanel = (UserControl) target;
                    return;

                case 5:

                    UpdaterButton = (Button) target;
                    UpdaterButton.Click += new RoutedEventHandler(this.Button_Click);
                    return;

                case 6:

                    mCloseButton = (Button) target;
                    return;
            }

            mIsInitialized = true;
        }
    }
}
