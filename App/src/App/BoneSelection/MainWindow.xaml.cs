/*
 * Hosts one wizard step at a time and drives the window's primary and secondary buttons from that
 * step's action kind. A step of kind Pick loads the next step when the primary button is pressed.
 * A step of kind Open or Import records the matching LoadState and closes the window on press, and
 * callers read that state through GetCurrentState. A step of kind Auto commits by itself on
 * double-click once it can commit. Some static queries hand their work to an invoker loaded
 * through ResourceLoader.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Windows.Threading;

namespace App.BoneSelection
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    internal sealed partial class MainWindow : Window
    {
        /// <summary>
        /// This is a separate enum from the LoadStatus that steps return. Only the Open and Import
        /// cases are ever stored, and a window that never reached such a step keeps None.
        /// </summary>
        internal enum LoadState
        {
            None,
            Open,
            Import
        }

        IWizardStep mCurrPicker;
        LoadState action;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The invoker runs the entry picked by the key string against the resource stream and
        /// returns its boxed result, which is unboxed to bool. A null result would throw here.
        /// </summary>
        internal static bool IsWindowReady(Window window)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            return (bool)invoker.Invoke(stream, "rTAKRIt)rt", new object[] { window }, null, null);
        }

        internal static bool IsWindowAllowed(Window window, DisplayOptions options)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            return (bool)invoker.Invoke(stream, "a3K!XIt)rt", new object[] { window, options }, null, null);
        }

        internal static bool IsWindowVisible(Window window)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            return (bool)invoker.Invoke(stream, "G1(\\`It)rt", new object[] { window }, null, null);
        }

        internal static LoadState GetState(Window window)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            return (LoadState)invoker.Invoke(stream, "%D7\"6It)rt", new object[] { window }, null, null);
        }

        public LoadState GetCurrentState()
        {
            return action;
        }

        void SetCurrentState(LoadState state)
        {
            action = state;
        }

        /// <summary>
        /// Open and Import steps finish the wizard. Any other step makes the current step's
        /// selected path the new current step.
        /// </summary>
        void primaryButton_Click(object sender, RoutedEventArgs args)
        {
            if (curretPicker.GetAction() == LoadStatus.Open || curretPicker.GetAction() == LoadStatus.Import)
            {
                Close();
            }
            else
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    loadProject(curretPicker.getselected_path());
                    Mouse.OverrideCursor = null;
                }
                catch (Exception e)
                {
                    // The message shows only the innermost exception. The wait cursor is cleared
                    // before the box appears so it does not stay on during the error.
                    while (e.InnerException != null)
                        e = e.InnerException;

                    Mouse.OverrideCursor = null;
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        IWizardStep curretPicker
        {
            get { return mCurrPicker; }
        }

        /// <summary>
        /// A null picker only beeps and leaves the current step in place.
        /// </summary>
        void loadProject(IWizardStep picker)
        {
            if (picker == null)
            {
                Console.Beep();
                return;
            }

            // The handler is detached from the old step, so its double-clicks stop affecting the
            // window once it is replaced.
            if (mCurrPicker != null)
                mCurrPicker.DoubleClick -= mCurrPicker_ChangeOngoing;

            mCurrPicker = picker;
            mCurrPicker.DoubleClick += mCurrPicker_ChangeOngoing;

            sessionHost.Content = mCurrPicker;
            titleText.Text = mCurrPicker.GetTitle();

            primaryButton.IsEnabled = mCurrPicker.CanCommit;

            // The button layout follows the step's action kind. Only the Open and Import cases
            // change the stored LoadState, so an earlier Open or Import state survives a later
            // Pick step.
            switch (mCurrPicker.GetAction())
            {
                case LoadStatus.Pick:
                    {
                        primaryButton.Visibility = Visibility.Visible;
                        primaryButton.Content = "Pick";
                        secondaryButton.Visibility = Visibility.Visible;
                    }
                    break;

                case LoadStatus.Open:
                    {
                        SetCurrentState(LoadState.Open);
                        primaryButton.Visibility = Visibility.Visible;
                        primaryButton.Content = "Open";
                        secondaryButton.Visibility = Visibility.Collapsed;
                    }
                    break;

                case LoadStatus.Import: 
                    {
                        SetCurrentState(LoadState.Import);
                        primaryButton.Visibility = Visibility.Visible;
                        primaryButton.Content = "Import";
                        secondaryButton.Visibility = Visibility.Collapsed;
                    }
                    break;

                case LoadStatus.Auto:
                    {
                        primaryButton.Visibility = Visibility.Collapsed;
                        secondaryButton.Visibility = Visibility.Visible;
                    }
                    break;

                // By this point mCurrPicker and the window content are already replaced. When
                // loadProject is called from primaryButton_Click, this exception ends up in its
                // error box.
                default: throw new NotSupportedException();
            }

            mCurrPicker.Load();
        }

        /// <summary>
        /// For Auto steps a double-click commits through the same path as the primary button. For
        /// other steps it only refreshes whether that button is enabled.
        /// </summary>
        void mCurrPicker_ChangeOngoing(object sender, EventArgs e)
        {
            if (curretPicker.GetAction() == LoadStatus.Auto)
            {
                if (curretPicker.CanCommit)
                    primaryButton_Click(primaryButton, new RoutedEventArgs());
            }
            else
            {
                primaryButton.IsEnabled = curretPicker.CanCommit;
            }
        }
    }
}
