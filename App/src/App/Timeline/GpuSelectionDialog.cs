/*
 * Shows a WPF dialog in which the user picks GPUs from a list, and reports whether the choice was
 * confirmed. The nested DialogViewModel is the dialog's DataContext and holds an array of GpuItem
 * wrappers, one per GpuInfo. When an item's selection flag changes, the item notifies the view
 * model. The view model then re-raises its own change notifications, so validity, the warning and
 * the selected set stay current in the bindings. Callers fill the view model through the public
 * viewModel field before showing the dialog, and afterwards read SelectedGpus and DialogResult.
 */
using evveTix.XnaIntegration;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Timeline
{
    internal sealed class GpuSelectionDialog : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Bindable state for the dialog; several read-only properties are computed on each read,
        /// so they only refresh in the view when a notification for them is raised.
        /// </summary>
        public sealed class DialogViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Starts at 0, so until a caller sets it, any selection at all makes WarningVisibility
            /// visible.
            /// </summary>
            private int licensedMaxGpuCount;

            /// <summary>
            /// Starts as an empty array, so the first Gpus assignment has no old handlers to
            /// detach, and counts read as 0 before any list is given.
            /// </summary>
            private GpuItem[] gpus = new GpuItem[0];

            private bool dontShowThisDialogIsChecked;

            private bool isAppStartup;

            public GpuItem[] Gpus
            {
                get
                {
                    return this.gpus;
                }
                set
                {
                    // A null list is rejected, which keeps the invariant that gpus is never null
                    // for the counting queries.
                    if (value == null)
                    {
                        throw new ArgumentNullException(StringTable.beb(478254075));
                    }
                    // Handlers are detached from the outgoing items first, so items no longer
                    // shown cannot keep raising notifications on this view model.
                    foreach (GpuItem current in this.gpus)
                    {
                        current.PropertyChanged -= this.OnGpuPropertyChanged;
                    }
                    this.gpus = value;
                    // Each item is subscribed once per occurrence, so an item listed twice would
                    // trigger the handler twice per change.
                    foreach (GpuItem current2 in this.gpus)
                    {
                        current2.PropertyChanged += this.OnGpuPropertyChanged;
                    }
                    // The last two of these three notifications are the same pair that
                    // OnGpuPropertyChanged raises when a single item's selection flips.
                    this.OnPropertyChanged(StringTable.beb(478254062));
                    this.OnPropertyChanged(StringTable.beb(478254037));
                    this.OnPropertyChanged(StringTable.beb(478254016));
                    return;
                }
            }

            /// <summary>
            /// A deferred query that is re-run on every enumeration, so it reflects the IsSelected
            /// flags at the time it is read, not at the time it was obtained.
            /// </summary>
            public IEnumerable<GpuInfo> SelectedGpus
            {
                get
                {
                    return from _ in this.Gpus
                           where _.IsSelected
                           select _.GpuInfo;
                }
            }

            public bool IsValid
            {
                get
                {
                    // Validity is decided solely by passing the current selected count to abv.jwe.
                    return abv.jwe(this.CountSelectedGpus());
                }
            }

            public bool ShowValidationMessage
            {
                get
                {
                    return !this.IsValid;
                }
            }

            public int LicensedMaxGpuCount
            {
                get
                {
                    return this.licensedMaxGpuCount;
                }
                set
                {
                    if (this.licensedMaxGpuCount != value)
                    {
                        this.licensedMaxGpuCount = value;
                        this.OnPropertyChanged(StringTable.beb(478254011));
                        this.OnPropertyChanged(StringTable.beb(478253969));
                    }
                }
            }

            public Visibility WarningVisibility
            {
                get
                {
                    int selectedCount = this.CountSelectedGpus();
                    int num = this.LicensedMaxGpuCount;
                    // Example: with 3 GPUs selected and a licensed maximum of 2, 3 <= 2 fails and
                    // the warning is Visible; with 2 selected it stays Collapsed.
                    if (selectedCount <= num)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }

            public Visibility DontShowThisDialogVisibility
            {
                get
                {
                    // The option is offered only when the dialog is opened at application startup.
                    if (!this.IsAppStartup)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }

            public bool DontShowThisDialogIsChecked
            {
                get
                {
                    return this.dontShowThisDialogIsChecked;
                }
                set
                {
                    // Equality guard so re-assigning the same value raises no notification.
                    if (this.dontShowThisDialogIsChecked != value)
                    {
                        this.dontShowThisDialogIsChecked = value;
                        this.OnPropertyChanged(StringTable.beb(478253961));
                        return;
                    }
                }
            }

            public bool IsAppStartup
            {
                get
                {
                    return this.isAppStartup;
                }
                set
                {
                    if (this.isAppStartup != value)
                    {
                        this.isAppStartup = value;
                        this.OnPropertyChanged(StringTable.beb(478253911));
                        this.OnPropertyChanged(StringTable.beb(478253890));
                        return;
                    }
                }
            }

            private int CountSelectedGpus()
            {
                // Does a full scan on each call; IsValid and WarningVisibility each call it, so
                // every read of them walks the whole array.
                return (from _ in this.Gpus
                        where _.IsSelected
                        select _).Count<GpuItem>();
            }

            private void OnGpuPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                string propertyName = e.PropertyName;
                if (propertyName != null)
                {
                    // Only the notification that GpuItem.IsSelected raises is acted on; changes to
                    // any other item property are ignored.
                    if (propertyName != StringTable.beb(478253578))
                    {
                        return;
                    }
                    this.OnPropertyChanged(StringTable.beb(478254037));
                    this.OnPropertyChanged(StringTable.beb(478254016));
                    return;
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                // The event itself is raised first, and only then are dependent notifications
                // chained below.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
                if (propertyName != null)
                {
                    // Dependent notifications cascade through recursion. One name raises two more,
                    // and the second of those raises one further, so a single change can fan out
                    // to four notifications. The chain ends because the last names match neither
                    // branch.
                    if (!(propertyName == StringTable.beb(478254016)))
                    {
                        if (!(propertyName == StringTable.beb(478253857)))
                        {
                            return;
                        }
                        this.OnPropertyChanged(StringTable.beb(478253843));
                        return;
                    }
                    else
                    {
                        this.OnPropertyChanged(StringTable.beb(478253969));
                        this.OnPropertyChanged(StringTable.beb(478253857));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one GpuInfo for display and adds a selectable flag that the view model listens to.
        /// </summary>
        public sealed class GpuItem : System.ComponentModel.INotifyPropertyChanged
        {
            private readonly GpuInfo gpuInfo;

            private bool isSelected;

            public GpuInfo GpuInfo
            {
                get
                {
                    return this.gpuInfo;
                }
            }

            public string Name
            {
                get
                {
                    return this.gpuInfo.Name;
                }
            }

            public bool HasMonitors
            {
                get
                {
                    // True only when the GPU reports at least one monitor name.
                    return this.gpuInfo.MonitorNames.Count > 0;
                }
            }

            public string MonitorNamesAsString
            {
                get
                {
                    // All monitor names are joined with a fixed separator, giving an empty string
                    // when there are none.
                    return string.Join(StringTable.beb(478253573), this.gpuInfo.MonitorNames.ToArray<string>());
                }
            }

            public bool CanChangeSelected
            {
                get
                {
                    // A primary GPU is always locked; a non-primary one can be toggled only when
                    // it is compatible. For example, primary or incompatible gives false, and
                    // non-primary and compatible gives true.
                    if (this.IsPrimary)
                    {
                        return false;
                    }
                    return !this.IsNotCompatible;
                }
            }

            public bool IsPrimary
            {
                get
                {
                    return this.gpuInfo.ContainsDefault;
                }
            }

            public bool IsNotCompatible
            {
                get
                {
                    // Compatibility is whatever abv.jwf returns for the wrapped GpuInfo, inverted.
                    return !abv.jwf(this.gpuInfo);
                }
            }

            public bool IsSelected
            {
                get
                {
                    return this.isSelected;
                }
                set
                {
                    // Notifies only on an actual change, so the view model does not recompute when
                    // a binding writes back the same value.
                    if (value != this.isSelected)
                    {
                        this.isSelected = value;
                        this.OnPropertyChanged(StringTable.beb(478253578));
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public GpuItem(GpuInfo gpuInfo)
            {
                // A GpuItem always wraps a non-null GpuInfo, which its properties dereference
                // without further checks.
                if (gpuInfo == null)
                {
                    throw new ArgumentNullException(StringTable.beb(478253598));
                }
                this.gpuInfo = gpuInfo;
            }

            private void OnPropertyChanged(string propertyName)
            {
                // The handler is copied to a local first, so a subscriber removed between the
                // check and the call cannot cause a null invocation.
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if (propertyChanged != null)
                {
                    System.ComponentModel.PropertyChangedEventArgs e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                    propertyChanged(this, e);
                }
            }
        }

        /// <summary>
        /// One instance for the dialog's lifetime; it becomes the DataContext, so code writing to
        /// this field and the XAML bindings share the same object.
        /// </summary>
        public readonly DialogViewModel viewModel = new DialogViewModel();

        private bool contentLoaded;

        public GpuSelectionDialog()
        {
            this.InitializeComponent();
            // Set after the XAML is loaded, so the bindings declared there resolve against the
            // view model.
            this.DataContext = this.viewModel;
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.beb(478253303), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Connection 1 is the accepting button and 2 the cancelling one; any other id only
            // marks the content as loaded.
            if (connectionId != 1)
            {
                if (connectionId != 2)
                {
                    this.contentLoaded = true;
                    return;
                }
                ((Button)target).Click += new RoutedEventHandler(delegate (object e, RoutedEventArgs h)
                {
                    // Cancel path: ShowDialog returns false.
                    base.DialogResult = new bool?(false);
                    this.Close();
                });
                return;
            }
            ((Button)target).Click += new RoutedEventHandler(delegate (object e, RoutedEventArgs h)
            {
                // Accept path: ShowDialog returns true, and the caller can then read the view
                // model's selected GPUs.
                base.DialogResult = new bool?(true);
                this.Close();
            });
            return;
        }
    }
}
