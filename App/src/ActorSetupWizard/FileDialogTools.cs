/*
 * Hosts the code-behind for three WPF windows and a user control, plus a value converter and a
 * window base class with a thread-safe status event. Each view's constructor calls
 * InitializeComponent, which loads its markup through Application.LoadComponent; during that load
 * WPF calls Connect once per connection id, storing named elements in fields and attaching click
 * handlers. ProjectPanel sends user actions to the ActorModel taken from its DataContext and shows
 * any exception in a dialog. ExportOptionsWindow exposes its export settings as dependency
 * properties, so the frame rate is validated on every set.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using cytaRia;
using zensaNix;

namespace ActorSetupWizard
{
    /// <summary>
    /// Window whose markup declares no named elements or handlers, so its Connect only marks the
    /// content as loaded.
    /// </summary>
    public sealed class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        public MainWindow2()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The contentLoaded guard makes repeated calls do nothing, so the markup is loaded into
        /// this instance at most once.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri((string) ResourceStrings4.GetString(-1721319941), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }

        private bool contentLoaded;
    }

    /// <summary>
    /// Panel with two matching action groups (menu button, editor, context menu, action button)
    /// that drive the ActorModel in DataContext, and raises CloseRequested and RefreshRequested for
    /// its host to handle.
    /// </summary>
    public sealed class ProjectPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public event EventHandler CloseRequested;

        public event EventHandler RefreshRequested;

        internal CameraSettingsPanel viewport;

        internal CameraSettingsPanel secondaryViewport;

        private Button firstMenuButton;

        private ActorEditor firstEditor;

        private ContextMenu firstContextMenu;

        private Button firstActionButton;

        private Button secondMenuButton;

        private ActorEditor secondEditor;

        private ContextMenu secondContextMenu;

        private Button secondActionButton;

        internal CheckBox extraCheckBox;

        private Expander filterExpander;

        internal ComboBox modeComboBox;

        private Expander optionsExpander;

        internal CheckBox optionsCheckBox;

        private bool contentLoaded;

        public ProjectPanel()
        {
            this.InitializeComponent();
            // Context menus open in their own popup tree, so without sharing the panel's name
            // scope, ElementName references inside them would not find the panel's named elements.
            // This must run after InitializeComponent, because Connect is what fills these fields.
            NameScope.SetNameScope(this.firstContextMenu, NameScope.GetNameScope(this));
            NameScope.SetNameScope(this.secondContextMenu, NameScope.GetNameScope(this));
        }

        public void UpdateButtonStates()
        {
            // Both action buttons share one state: enabled only when a model exists, a video is
            // open and nothing is processing. For example, IsVideoOpen true and IsProcessing true
            // disables both.
            this.firstActionButton.IsEnabled = (this.secondActionButton.IsEnabled = (this.GetModel() != null && this.GetModel().IsVideoOpen && !this.GetModel().IsProcessing));
        }

        private ActorModel GetModel()
        {
            // A null DataContext gives null, which UpdateButtonStates checks for; any other
            // non-ActorModel value makes this cast throw.
            return (ActorModel)base.DataContext;
        }

        private void OnSecondActionClick(object sender, RoutedEventArgs e)
        {
            // A click that arrives while the model is processing is ignored instead of starting a
            // second run.
            if (this.GetModel().IsProcessing)
            {
                return;
            }
            try
            {
                this.GetModel().dzg();
            }
            catch (Exception ex)
            {
                Window window = System.Windows.Window.GetWindow(this);
                string title = (string) ResourceStrings4.GetString(-1721293295);
                // Only the message of the exception returned by UnwrapOne is shown, and the
                // exception is not rethrown, so the panel stays usable.
                string message = ex.UnwrapOne().Message;
                Dialogs.fzd(window, title, message);
                return;
            }
        }

        private void OnFirstActionClick(object sender, RoutedEventArgs e)
        {
            if (this.GetModel().IsProcessing)
            {
                return;
            }
            try
            {
                this.GetModel().dzh();
            }
            catch (Exception ex)
            {
                Window window = System.Windows.Window.GetWindow(this);
                string title = (string) ResourceStrings4.GetString(-1721293295);
                string message = ex.UnwrapOne().Message;
                Dialogs.fzd(window, title, message);
                return;
            }
        }

        /// <summary>
        /// Lets the user edit the project's jitter removal options in a modal dialog owned by this
        /// panel's window.
        /// </summary>
        private void OnJitterRemovalClick(object sender, RoutedEventArgs e)
        {
            bool flag = true;
            JitterRemovalDialog jitterDialog = new JitterRemovalDialog();
            jitterDialog.SetOptions(this.GetModel().Project.plu().JitterRemovalOptions.Clone());
            jitterDialog.Owner = Window.GetWindow(this);
            JitterRemovalDialog jitterDialog2 = jitterDialog;
            // GetValueOrDefault turns a null result into false, so the options are written back
            // only when the dialog returned true.
            if (jitterDialog2.ShowDialog().GetValueOrDefault() == flag & true)
            {
                this.GetModel().Project.plu().JitterRemovalOptions = jitterDialog2.GetOptions().Clone();
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            DelegateHelper.RaiseEvent(this, this.CloseRequested);
        }

        /// <summary>
        /// Runs after the filter slider pushes a new value into its source. The three model calls
        /// keep this order, and eae runs only when TrajectoryFilterPasses is above zero; with 0
        /// passes only dzm and dqt run.
        /// </summary>
        private void OnFilterSourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            this.GetModel().dzm();
            if (this.GetModel().TrajectoryFilterPasses > 0)
            {
                this.GetModel().eae();
            }
            this.GetModel().dqt();
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri((string) ResourceStrings4.GetString(-1721328364), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate ResolveEventHandler(Type delegateType, string handler)
        {
            // Binds the named method on this instance to the requested delegate type; creating the
            // delegate throws if no method with a matching name and signature exists.
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Each connection id maps to one element in the loaded markup, so ids and element
            // types must stay in step with it or the casts throw.
            switch (connectionId)
            {
            case 1:
                this.viewport = (CameraSettingsPanel)target;
                return;
            case 2:
                ((Hyperlink)target).Click += this.OnCloseClick;
                return;
            case 3:
                this.secondaryViewport = (CameraSettingsPanel)target;
                return;
            case 4:
                ((Hyperlink)target).Click += delegate(object linkSender, RoutedEventArgs linkArgs)
                {
                    // The anonymous handler ignores its sender and arguments and raises
                    // RefreshRequested with this panel as the source.
                    DelegateHelper.RaiseEvent(this, this.RefreshRequested);
                };
                return;
            case 5:
                this.firstMenuButton = (Button)target;
                return;
            case 6:
                this.firstEditor = (ActorEditor)target;
                return;
            case 7:
                this.firstContextMenu = (ContextMenu)target;
                return;
            case 8:
                this.firstActionButton = (Button)target;
                this.firstActionButton.Click += this.OnFirstActionClick;
                return;
            case 9:
                this.secondMenuButton = (Button)target;
                return;
            case 10:
                this.secondEditor = (ActorEditor)target;
                return;
            case 11:
                this.secondContextMenu = (ContextMenu)target;
                return;
            case 12:
                this.secondActionButton = (Button)target;
                this.secondActionButton.Click += this.OnSecondActionClick;
                return;
            case 13:
                this.extraCheckBox = (CheckBox)target;
                return;
            case 14:
                this.filterExpander = (Expander)target;
                return;
            case 15:
                this.modeComboBox = (ComboBox)target;
                return;
            case 16:
                ((Hyperlink)target).Click += this.OnJitterRemovalClick;
                return;
            case 17:
                ((Slider)target).SourceUpdated += this.OnFilterSourceUpdated;
                return;
            case 18:
                this.optionsExpander = (Expander)target;
                return;
            case 19:
                this.optionsCheckBox = (CheckBox)target;
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }

    /// <summary>
    /// Modal dialog holding export settings; a host may supply extra UI through SetContentElement,
    /// which fills the ContentPresenter.
    /// </summary>
    public sealed class ExportOptionsWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        public ExportOptionsWindow()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty RecenterCoordinatesProperty = DependencyProperty.Register((string) ResourceStrings4.GetString(-1721321852), typeof(bool), typeof(ExportOptionsWindow));

        public static readonly DependencyProperty TPoseInFirstFrameProperty = DependencyProperty.Register((string) ResourceStrings4.GetString(-1721321826), typeof(bool), typeof(ExportOptionsWindow));

        public static readonly DependencyProperty ExportCamerasProperty = DependencyProperty.Register((string) ResourceStrings4.GetString(-1721321802), typeof(bool), typeof(ExportOptionsWindow));

        /// <summary>
        /// Defaults to 1 frame per second; ValidateFrameRate is checked on every set, so a value
        /// that fails it makes SetValue throw instead of being stored.
        /// </summary>
        public static readonly DependencyProperty ExportFramesPerSecondProperty = DependencyProperty.Register((string) ResourceStrings4.GetString(-1721321918), typeof(float), typeof(ExportOptionsWindow), new PropertyMetadata(1f), new ValidateValueCallback(ValidateFrameRate));

        /// <summary>
        /// Plain field, not a dependency property; it reaches ExportFramesPerSecond only when the
        /// user clicks the matching button.
        /// </summary>
        private float pendingFrameRate;

        private CheckBox exportCamerasCheckBox;

        private ContentPresenter contentPresenter;

        private bool contentLoaded;

        public UIElement GetContentElement()
        {
            return (UIElement)this.contentPresenter.Content;
        }

        public void SetContentElement(UIElement ui)
        {
            this.contentPresenter.Content = ui;
        }

        public bool RecenterCoordinates
        {
            get
            {
                return (bool)base.GetValue(RecenterCoordinatesProperty);
            }
            set
            {
                base.SetValue(RecenterCoordinatesProperty, value);
            }
        }

        public bool TPoseInFirstFrame
        {
            get
            {
                return (bool)base.GetValue(TPoseInFirstFrameProperty);
            }
            set
            {
                base.SetValue(TPoseInFirstFrameProperty, value);
            }
        }

        public bool ExportCameras
        {
            get
            {
                return (bool)base.GetValue(ExportCamerasProperty);
            }
            set
            {
                base.SetValue(ExportCamerasProperty, value);
            }
        }

        public float ExportFramesPerSecond
        {
            get
            {
                return (float)base.GetValue(ExportFramesPerSecondProperty);
            }
            set
            {
                base.SetValue(ExportFramesPerSecondProperty, value);
            }
        }

        private static bool ValidateFrameRate(object value)
        {
            // Only values strictly above zero pass, so 0, negatives and NaN are rejected; 0.5
            // passes.
            return (float)value > 0f;
        }

        public bool IsExportCheckEnabled()
        {
            return this.exportCamerasCheckBox.IsEnabled;
        }

        public void SetExportEnabled(bool enabled)
        {
            // Disabling the check box also clears ExportCameras, so a value checked earlier is not
            // exported; enabling it again does not restore that value.
            this.exportCamerasCheckBox.IsEnabled = enabled;
            if (!enabled)
            {
                this.ExportCameras = false;
            }
        }

        public float GetPendingFrameRate()
        {
            return this.pendingFrameRate;
        }

        public void SetPendingFrameRate(float frameRate)
        {
            this.pendingFrameRate = frameRate;
        }

        private void OnUsePendingFrameRateClick(object sender, RoutedEventArgs e)
        {
            // pendingFrameRate starts at 0 unless SetPendingFrameRate was called, and 0 fails
            // ValidateFrameRate, so a positive value must be set before this click.
            this.ExportFramesPerSecond = this.GetPendingFrameRate();
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri((string) ResourceStrings4.GetString(-1721321882), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                ((Button)target).Click += delegate(object buttonSender, RoutedEventArgs buttonArgs)
                {
                    ((Button)buttonSender).Focus();
                    // Focusing the button first moves focus off any edited field, so a binding
                    // that updates on lost focus commits before validation runs. DialogResult is
                    // set, which closes the dialog as accepted, only when HasValidationError
                    // returns false.
                    if (!ControlHelper.HasValidationError(this, true))
                    {
                        base.DialogResult = new bool?(true);
                    }
                };
                return;
            case 2:
                this.exportCamerasCheckBox = (CheckBox)target;
                return;
            case 3:
                ((Button)target).Click += this.OnUsePendingFrameRateClick;
                return;
            case 4:
                this.contentPresenter = (ContentPresenter)target;
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }

    /// <summary>
    /// One-way converter that builds a display label for a Category.
    /// </summary>
    public sealed class ItemLabelConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Category category = value as Category;
            if (category == null)
            {
                // Any value that is not a Category, null included, gives null, so the bound target
                // shows nothing.
                return null;
            }
            // The label joins zht(), a resource string, ToString() and a second resource string,
            // in that order.
            return category.zht() + (string) ResourceStrings4.GetString(-1721273389) + category.ToString() + (string) ResourceStrings4.GetString(-1721273381);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is unsupported, so bindings using this converter must not write to
            // their source.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Window base that keeps a status text and a busy flag and offers a statusChanged event whose
    /// subscriptions can change from any thread.
    /// </summary>
    public class NotifyingWindow : System.Windows.Window
    {
        private EventHandler statusChanged;

        public void AddStatusChanged(EventHandler handler)
        {
            EventHandler current = this.statusChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                // CompareExchange stores the combined delegate only if the field still holds the
                // value read; when another thread changed it in between, the loop retries with the
                // newer value, so neither subscription is lost.
                current = Interlocked.CompareExchange<EventHandler>(ref this.statusChanged, combined, previous);
            }
            while (current != previous);
        }

        public void RemoveStatusChanged(EventHandler handler)
        {
            EventHandler current = this.statusChanged;
            EventHandler previous;
            do
            {
                previous = current;
                // Delegate.Remove returns the list unchanged when the handler is absent, so
                // removing a handler that was never added still ends the loop after one pass.
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref this.statusChanged, remaining, previous);
            }
            while (current != previous);
        }

        protected virtual void RaiseStatusChanged()
        {
            // Raises from the field's current value; derived classes may override this to add work
            // around the notification.
            DelegateHelper.RaiseEvent(this, this.statusChanged);
        }

        internal string GetStatusText()
        {
            return this.statusText;
        }

        internal void SetStatusText(string text)
        {
            // Setting the text, like SetIsBusy, raises no event; callers that want subscribers
            // told must call RaiseStatusChanged themselves.
            this.statusText = text;
        }

        internal bool GetIsBusy()
        {
            return this.isBusy;
        }

        internal void SetIsBusy(bool busy)
        {
            this.isBusy = busy;
        }

        private string statusText;

        private bool isBusy;
    }
}
