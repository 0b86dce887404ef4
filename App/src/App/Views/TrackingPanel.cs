/*
 * A tracking panel bound to a MotionCaptureSession through its DataContext. Its step buttons track
 * the current frame forward or backward, a filter slider re-runs trajectory filtering, a link
 * opens the jitter-removal dialog, and two banner links raise PrimaryActionRequested and
 * SecondaryActionRequested for the host to handle. Connect fills the element fields and wires
 * handlers while InitializeComponent loads the markup. The constructor then gives the panel's name
 * scope to both options menus, which is why that step must come after loading. UpdateButtonStates
 * is called from outside to enable or disable the single-frame buttons.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using cytaRia;
using Viewer;

namespace App.Views
{
    public sealed class TrackingPanel : UserControl, IComponentConnector
    {
        /// <summary>
        /// Backing delegate for PrimaryActionRequested. It is changed only through the lock-free
        /// accessors below and is read when the primary banner link is clicked.
        /// </summary>
        private EventHandler primaryActionRequested;

        public event EventHandler PrimaryActionRequested
        {
            // Lock-free add: reads the current delegate, builds the combined one, and stores it
            // only if the field still holds what was read. If another thread changed the field in
            // between, CompareExchange returns the new value and the loop retries with it.
            add
            {
                EventHandler eventHandler = this.primaryActionRequested;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.primaryActionRequested, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the list unchanged.
            remove
            {
                EventHandler eventHandler = this.primaryActionRequested;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.primaryActionRequested, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        private EventHandler secondaryActionRequested;

        /// <summary>
        /// Same lock-free pattern as PrimaryActionRequested, over its own backing field.
        /// </summary>
        public event EventHandler SecondaryActionRequested
        {
            add
            {
                EventHandler eventHandler = this.secondaryActionRequested;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.secondaryActionRequested, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = this.secondaryActionRequested;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.secondaryActionRequested, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        internal DismissableBanner PrimaryCameraView;

        internal DismissableBanner SecondaryCameraView;

        private Button trackBackwardButton;

        private ContextMenuToggleButton backwardOptionsToggle;

        private ContextMenu backwardOptionsMenu;

        private Button trackFrameBackwardButton;

        private Button trackForwardButton;

        private ContextMenuToggleButton forwardOptionsToggle;

        private ContextMenu forwardOptionsMenu;

        private Button trackFrameForwardButton;

        internal CheckBox ShowTrailsCheckBox;

        private Expander trackingOptionsExpander;

        internal ComboBox FilterComboBox;

        private Expander postProcessingExpander;

        internal CheckBox RemoveJitterCheckBox;

        private bool contentLoaded;

        /// <summary>
        /// Only the two single-frame buttons change here. Both are enabled exactly when a session
        /// exists, its video is open and it is not processing. Unlike the click handlers, this
        /// method tolerates a null DataContext, which simply disables them.
        /// </summary>
        public void UpdateButtonStates()
        {
            Button backwardButton = this.trackFrameBackwardButton;
            Button forwardButton = this.trackFrameForwardButton;
            bool canTrack = this.GetSession() != null && this.GetSession().IsVideoOpen && !this.GetSession().IsProcessing;
            forwardButton.IsEnabled = canTrack;
            backwardButton.IsEnabled = canTrack;
        }

        /// <summary>
        /// Direct cast of DataContext: another type throws InvalidCastException, and null yields
        /// null, which only UpdateButtonStates checks for.
        /// </summary>
        private MotionCaptureSession GetSession()
        {
            return (MotionCaptureSession)base.DataContext;
        }

        public TrackingPanel()
        {
            this.InitializeComponent();
            // The menus are assigned by Connect ids 7 and 11 during InitializeComponent, so these
            // calls must come after it. Giving the menus the panel's name scope lets names used
            // inside them resolve against the panel.
            NameScope.SetNameScope(this.backwardOptionsMenu, NameScope.GetNameScope(this));
            NameScope.SetNameScope(this.forwardOptionsMenu, NameScope.GetNameScope(this));
        }

        /// <summary>
        /// Ignored while the session is processing. Any exception from TrackCurrentFrameBackward is
        /// shown in an error dialog owned by this panel's window, with the message taken from
        /// ex.UnwrapOne() rather than from ex itself.
        /// </summary>
        private void OnTrackFrameBackwardClick(object sender, RoutedEventArgs args)
        {
            Exception ex;
            if (!this.GetSession().IsProcessing)
            {
                try
                {
                    this.GetSession().TrackCurrentFrameBackward();
                }
                catch (Exception exception)
                {
                    ex = exception;
                    Window window = Window.GetWindow(this);
                    string caption = ResourceStrings4.GetString(-194552319);
                    string message = ex.UnwrapOne().Message;

                    global::MessageDialog.ShowError(window, caption, message);
                }
            }
        }

        /// <summary>
        /// The dialog receives Clone() of the project's jitter-removal options. Clone() of the
        /// dialog's options is assigned back only when ShowDialog returns true; a null result
        /// counts as false through GetValueOrDefault, so on cancel the options property is not
        /// reassigned.
        /// </summary>
        private void OnJitterRemovalSettingsClick(object sender, RoutedEventArgs args)
        {
            JitterRemovalDialog dialog = new JitterRemovalDialog();
            dialog.SetOptions(this.GetSession().Project.GetOptions().JitterRemovalOptions.Clone());
            dialog.Owner = Window.GetWindow(this);
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                this.GetSession().Project.GetOptions().JitterRemovalOptions = dialog.GetOptions().Clone();
            }
        }

        /// <summary>
        /// Raises PrimaryActionRequested with this panel as sender.
        /// </summary>
        private void OnPrimaryBannerLinkClick(object sender, RoutedEventArgs args)
        {
            DelegateHelper.RaiseEvent(this, this.primaryActionRequested);
        }

        private void OnSecondaryBannerLinkClick(object sender, RoutedEventArgs args)
        {
            DelegateHelper.RaiseEvent(this, this.secondaryActionRequested);
        }

        /// <summary>
        /// Tracking is stopped first. Filter passes are then applied only when
        /// TrajectoryFilterPasses is above zero, while the region of interest is reprocessed in
        /// every case, so with 0 passes only stopping and reprocessing run.
        /// </summary>
        private void OnFilterSliderSourceUpdated(object sender, DataTransferEventArgs args)
        {
            this.GetSession().StopTracking();
            if (this.GetSession().TrajectoryFilterPasses > 0)
            {
                this.GetSession().ApplyFilterPasses();
            }
            this.GetSession().ReprocessRegionOfInterest();
        }

        /// <summary>
        /// Loads the markup once; the contentLoaded flag makes later calls no-ops, and the Connect
        /// calls that fill the fields happen during this load.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194583911), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        /// <summary>
        /// Builds a delegate of the requested type bound to the method of this instance named by
        /// handler. Delegate.CreateDelegate throws if no matching method exists.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Maps each connection id to its element. Most ids only store the element in a field, some
        /// only subscribe a handler, and ids 8 and 12 do both. Unknown ids only set contentLoaded.
        /// </summary>
        [DebuggerNonUserCode, SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes"), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.PrimaryCameraView = (DismissableBanner)target;
                    return;
                case 2:
                    ((Hyperlink)target).Click += this.OnPrimaryBannerLinkClick;
                    return;
                case 3:
                    this.SecondaryCameraView = (DismissableBanner)target;
                    return;
                case 4:
                    ((Hyperlink)target).Click += this.OnSecondaryBannerLinkClick;
                    return;
                case 5:
                    this.trackBackwardButton = (Button)target;
                    return;
                case 6:
                    this.backwardOptionsToggle = (ContextMenuToggleButton)target;
                    return;
                case 7:
                    this.backwardOptionsMenu = (ContextMenu)target;
                    return;
                case 8:
                    this.trackFrameBackwardButton = (Button)target;
                    this.trackFrameBackwardButton.Click += this.OnTrackFrameBackwardClick;
                    return;
                case 9:
                    this.trackForwardButton = (Button)target;
                    return;
                case 10:
                    this.forwardOptionsToggle = (ContextMenuToggleButton)target;
                    return;
                case 11:
                    this.forwardOptionsMenu = (ContextMenu)target;
                    return;
                case 12:
                    this.trackFrameForwardButton = (Button)target;
                    // Forward counterpart of OnTrackFrameBackwardClick, with the same processing
                    // guard, catch-all handling and UnwrapOne message.
                    this.trackFrameForwardButton.Click += delegate(object sender, RoutedEventArgs e)
                    {
                        Exception ex;
                        if (!this.GetSession().IsProcessing)
                        {
                            try
                            {
                                this.GetSession().TrackCurrentFrameForward();
                            }
                            catch (Exception exception)
                            {
                                ex = exception;
                                Window window = Window.GetWindow(this);
                                string caption = ResourceStrings4.GetString(-194552319);
                                string message = ex.UnwrapOne().Message;
                                global::MessageDialog.ShowError(window, caption, message);
                            }
                        }
                    };
                    return;
                case 13:
                    this.ShowTrailsCheckBox = (CheckBox)target;
                    return;
                case 14:
                    this.trackingOptionsExpander = (Expander)target;
                    return;
                case 15:
                    this.FilterComboBox = (ComboBox)target;
                    return;
                case 16:
                    ((Hyperlink)target).Click += this.OnJitterRemovalSettingsClick;
                    return;
                case 17:
                    ((Slider)target).SourceUpdated += this.OnFilterSliderSourceUpdated;
                    return;
                case 18:
                    this.postProcessingExpander = (Expander)target;
                    return;
                case 19:
                    this.RemoveJitterCheckBox = (CheckBox)target;
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
