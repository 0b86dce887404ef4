/*
 * Shows a list of GPUs to select, bound to a GpuSelectionModel that becomes the window's
 * DataContext. Each GpuItem wraps a GpuInfo and raises a notification when its selection flips.
 * The model subscribes to every item in its Gpus array and re-raises that as changes to its own
 * derived properties, which a dependency chain inside RaisePropertyChanged spreads further.
 * Selection count, validity and warning visibility are recomputed on every read rather than
 * cached. Two buttons close the window with DialogResult true or false.
 */
namespace App.Ui
{
    using evveTix.XnaIntegration;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    internal sealed class GpuSelectionWindow : Window, System.Windows.Markup.IComponentConnector
    {
        private bool contentLoaded;
        public readonly GpuSelectionModel Model = new GpuSelectionModel();

        public GpuSelectionWindow()
        {
            this.InitializeComponent();
            // Model is readonly, so the window stays bound to this one instance for its lifetime,
            // and callers configure the dialog by setting that instance's properties.
            this.DataContext = Model;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(LookupStrings.fys(-1053662083), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Id 1 sets DialogResult to true and id 2 sets it to false. WPF only allows setting
            // DialogResult on a window opened with ShowDialog and throws otherwise.
            switch (connectionId)
            {
                default:
                    break;

                case 1:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(
                    (sender, e) =>
                    {
                        this.DialogResult = new System.Nullable<bool>(true);
                        this.Close();
                    });

                    return;

                case 2:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler((sender, e) =>
                    {
                        this.DialogResult = new System.Nullable<bool>(false);
                        this.Close();
                    });

                    return;
            }

            contentLoaded = true;
        }

        public sealed class GpuSelectionModel : INotifyPropertyChanged
        {
            private int licensedMaxGpuCount;
            private bool dontShowThisDialogIsChecked;
            private bool isAppStartup;
            private PropertyChangedEventHandler propertyChanged;
            /// <summary>
            /// Starts as an empty array, not null, so the getters and the first Gpus assignment
            /// never dereference null.
            /// </summary>
            private GpuItem[] gpus = new GpuItem[0];

            public GpuSelectionModel()
            { }

            public GpuItem[] Gpus
            {
                get
                {
                    return this.gpus;
                }

                set
                {
                    // Null is rejected before anything changes, so the current items keep their
                    // subscriptions.
                    if (value == null)
                    {
                        throw new System.ArgumentNullException(LookupStrings.fys(-1053661327));
                    }

                    // Detaching the old items first stops a replaced array from still raising
                    // changes on this model. Removal with a fresh delegate works because delegates
                    // compare by target and method.
                    foreach (var item in gpus)
                    {
                        item.PropertyChanged -= new PropertyChangedEventHandler(
                        OnGpuPropertyChanged);
                    }

                    gpus = value;

                    // Every element must be non-null, because this loop dereferences each one. The
                    // new array is already stored and the old items detached when a null element
                    // throws here.
                    foreach (var item in gpus)
                    {
                        item.PropertyChanged += new PropertyChangedEventHandler(
                        OnGpuPropertyChanged);
                    }

                    // The third name is one that RaisePropertyChanged expands into further
                    // notifications.
                    this.RaisePropertyChanged(LookupStrings.fys(-1053661340));
                    this.RaisePropertyChanged(LookupStrings.fys(-1053661345));
                    this.RaisePropertyChanged(LookupStrings.fys(-1053661366));
                }
            }

            public IEnumerable<GpuInfo> SelectedGpus
            {
                get
                {
                    // Deferred query: filtering runs when the result is enumerated, against the
                    // Gpus array and IsSelected values at that moment, so a held result can change
                    // between enumerations.
                    var selected =
                     Gpus.Where(gpu => gpu.IsSelected).
                     Select(gpu => gpu.GpuInfo);

                    return selected;
                }
            }

            private int CountSelected()
            {
                return this.Gpus.Count(gpu => gpu.IsSelected);
            }

            public bool IsValid
            {
                get
                {
                    return LicenseChecker.bkl(this.CountSelected());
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
                    // The equality check means assigning the current value raises nothing. The
                    // same holds for the other setters.
                    if (licensedMaxGpuCount != value)
                    {
                        this.licensedMaxGpuCount = value;
                        this.RaisePropertyChanged(LookupStrings.fys(-1053661391));
                        this.RaisePropertyChanged(LookupStrings.fys(-1053661413));
                    }
                }
            }

            public Visibility WarningVisibility
            {
                get
                {
                    // Visible only when selections exceed the licensed maximum. With
                    // LicensedMaxGpuCount 2, three selected gives Visible and two gives Collapsed.
                    // The field starts at 0, so until it is set, any selection shows the warning.
                    if ((this.CountSelected()) <= (this.LicensedMaxGpuCount))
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
                    if (this.IsAppStartup)
                    {
                        return Visibility.Visible;
                    }
                    
                    return Visibility.Collapsed;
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
                    if (dontShowThisDialogIsChecked != value)
                    {
                        dontShowThisDialogIsChecked = value;
                        this.RaisePropertyChanged(LookupStrings.fys(-1053661437));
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
                    if (isAppStartup != value)
                    {
                        isAppStartup = value;
                        this.RaisePropertyChanged(LookupStrings.fys(-1053661219));
                        this.RaisePropertyChanged(LookupStrings.fys(-1053661240));
                    }
                }
            }

            private void OnGpuPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                string name = e.PropertyName;

                // Only the name GpuItem.IsSelected raises (same lookup key) is relayed. Any other
                // name, or a null name, is ignored.
                if (name == null || name != LookupStrings.fys(-1053661568))
                {
                    return;
                }

                // These are the last two names the Gpus setter raises, so one selection flip
                // refreshes the same derived values as replacing the whole array.
                this.RaisePropertyChanged(LookupStrings.fys(-1053661345));
                this.RaisePropertyChanged(LookupStrings.fys(-1053661366));
            }

            /// <summary>
            /// Synchronized add and remove lock on the instance, so concurrent subscriptions cannot
            /// overwrite each other's change to the delegate field.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add
                {
                    this.propertyChanged += value;
                }

                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
                {
                    this.propertyChanged -= value;
                }
            }

            /// <summary>
            /// Copies the delegate to a local, so a handler removed on another thread between the
            /// null check and the call cannot cause a null dereference. Listeners get the requested
            /// name first, then derived names follow by recursion: the third Gpus name adds two
            /// more, and the second of those adds one more, making four notifications in all. A
            /// null name reaches handlers as is and stops the chain. A new rule must not lead back
            /// to a name already in its chain, or the recursion never ends.
            /// </summary>
            private void RaisePropertyChanged(string propertyName)
            {
                var handler = this.propertyChanged;

                if (handler != null)
                {
                    handler.Invoke(this,
                      new PropertyChangedEventArgs(
                        propertyName));
                }

                if (propertyName == null)
                {
                    return;
                }

                if (propertyName == LookupStrings.fys(-1053661366))
                {
                    this.RaisePropertyChanged(LookupStrings.fys(-1053661413));
                    this.RaisePropertyChanged(LookupStrings.fys(-1053661269));
                    return;
                }

                if (propertyName == LookupStrings.fys(-1053661269))
                {
                    this.RaisePropertyChanged(LookupStrings.fys(-1053661287));
                }
            }
        }

        /// <summary>
        /// Row model for one GPU. Everything except IsSelected is read from the wrapped GpuInfo on
        /// each access, and IsSelected is the only state that changes and is observed.
        /// </summary>
        public sealed class GpuItem : INotifyPropertyChanged
        {
            private readonly GpuInfo gpuInfo;
            private bool isSelected;
            private PropertyChangedEventHandler propertyChanged;

            public GpuItem(GpuInfo gpuInfo)
            {
                if (gpuInfo == null)
                {
                    throw new ArgumentNullException(LookupStrings.fys(-1053661548));
                }

                this.gpuInfo = gpuInfo;
            }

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
                    return (this.gpuInfo.MonitorNames.Count) > 0;
                }
            }

            public string MonitorNamesAsString
            {
                get
                {
                    // With no monitor names, the join yields the empty string.
                    return String.Join(LookupStrings.fys(-1053661553),
                           this.
                           gpuInfo.
                           MonitorNames.
                           ToArray());
                }
            }

            public bool CanChangeSelected
            {
                get
                {
                    // Only a non-primary GPU that LicenseChecker.bkm accepts is changeable. A
                    // primary one, or one that bkm rejects, gives false.
                    if (true == this.
                                IsPrimary)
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
                    return this.
                           gpuInfo.
                           ContainsDefault;
                }
            }

            public bool IsNotCompatible
            {
                get
                {
                    return ((LicenseChecker.bkm(this.gpuInfo))) ==
                           (false);
                }
            }

            public bool IsSelected
            {
                get
                {
                    return this.isSelected;
                }

                // Does not consult CanChangeSelected, so code can still select a primary or
                // incompatible item. A notification goes out only on an actual flip, which is what
                // the model's OnGpuPropertyChanged listens for.
                set
                {
                    if (value != isSelected)
                    {
                        this.isSelected = value;
                        this.RaisePropertyChanged(LookupStrings.fys(-1053661568));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add
                {
                    this.propertyChanged += value;
                }

                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
                {
                    this.propertyChanged -= value;
                }
            }

            /// <summary>
            /// Same copy-then-invoke pattern as the model's, but with no chain of derived names.
            /// </summary>
            private void RaisePropertyChanged(string propertyName)
            {
                var handler = this.propertyChanged;

                if (handler != null)
                {
                    var args = new PropertyChangedEventArgs(propertyName);
                    handler.Invoke(this, args);
                }
            }
        }
    }
}
