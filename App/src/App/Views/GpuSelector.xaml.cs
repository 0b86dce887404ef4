namespace App.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    using evveTix.SharpDXIntegration;

    /// <summary>
    /// Interaction logic for GpuSelector.xaml
    /// </summary>
    internal sealed partial class GpuSelector : Window
    {
        /// <summary>
        /// The view model.
        /// </summary>
        public readonly GpuSelectionViewModel viewModel = new GpuSelectionViewModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="GpuSelector"/> class.
        /// Create a gpu selection window
        /// </summary>
        public GpuSelector()
        {
            this.InitializeComponent();
            // The bindings in the markup resolve against the view model. The view model instance
            // is created with the window, so callers fill its Gpus and licensed maximum through
            // the public field.
            this.DataContext = this.viewModel;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is allowed only when the window was opened with ShowDialog.
            // Otherwise WPF throws an InvalidOperationException.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is allowed only when the window was opened with ShowDialog.
            // Otherwise WPF throws an InvalidOperationException.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// The gpu.
        /// </summary>
        public sealed class GpuItem : INotifyPropertyChanged
        {
            /// <summary>
            /// The info.
            /// </summary>
            private readonly GpuInfo info;

            /// <summary>
            /// The is selected.
            /// </summary>
            private bool selected;

            /// <summary>
            /// Initializes a new instance of the <see cref="GpuItem"/> class.
            /// </summary>
            /// <param name="info"> The info. </param>
            public GpuItem(GpuInfo info)
            {
                // Every property reads from the info, so a missing one is rejected here rather
                // than failing later in a binding.
                if (info == null)
                {
                    throw new ArgumentNullException(ResourceStrings4.GetString(1111069965));
                }

                this.info = info;
            }

            /// <summary>Occurs when a property value changes.</summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets the info.
            /// </summary>
            public GpuInfo GpuInfo => this.info;

            /// <summary>
            /// Gets the name.
            /// </summary>
            public string Name => this.info.Name;

            /// <summary>
            /// Gets a value indicating whether has monitors.
            /// </summary>
            public bool HasMonitors => this.info.MonitorNames.Count > 0;

            /// <summary>
            /// Gets the monitor names as string.
            /// </summary>
            public string MonitorNamesAsString => string.Join(ResourceStrings4.GetString(1111069976), this.info.MonitorNames.ToArray());

            /// <summary>
            /// Gets a value indicating whether can change selected.
            /// </summary>
            public bool CanChangeSelected => !this.IsPrimary && !this.IsNotCompatible;

            /// <summary>
            /// Gets a value indicating whether is default.
            /// </summary>
            public bool IsPrimary => this.info.IsDefault;

            /// <summary>
            /// Gets a value indicating whether is compatible.
            /// </summary>
            public bool IsNotCompatible => !this.info.IsCompatible;

            /// <summary>
            /// Gets a value indicating whether is integrated.
            /// </summary>
            public bool IsIntegrated => this.info.IsIntegrated;

            /// <summary>
            /// Gets or sets a value indicating whether is selected.
            /// </summary>
            public bool IsSelected
            {
                get => this.selected;

                set
                {
                    // Raises only on a real change, so rebinding the same value does not set off
                    // the view model's cascade of dependent notifications.
                    if (value != this.selected)
                    {
                        this.selected = value;
                        this.OnPropertyChanged(ResourceStrings4.GetString(1111069921));
                    }
                }
            }

            /// <summary>
            /// The on property changed.
            /// </summary>
            /// <param name="name">
            /// The name of property which property changed.
            /// </param>
            private void OnPropertyChanged(string name)
            {
                // Copies the handler first, so a subscriber removed between the check and the call
                // cannot leave a null delegate.
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    var eventArgs = new PropertyChangedEventArgs(name);
                    handler(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// The view model.
        /// </summary>
        public sealed class GpuSelectionViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// The licensed max gpu count.
            /// </summary>
            private int licensedMaxGpuCount;

            /// <summary>
            /// The gpus.
            /// </summary>
            private GpuItem[] gpus = new GpuItem[0];

            /// <summary>Occurs when a property value changes.</summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets or sets the gpus.
            /// </summary>
            public GpuItem[] Gpus
            {
                get => this.gpus;

                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException(ResourceStrings4.GetString(1111069938));
                    }

                    // Detach from the old items before replacing the array. Otherwise they would
                    // keep raising into this view model and be kept alive by the handler.
                    foreach (var gpu in this.gpus)
                    {
                        // Detaching uses the same handler that was attached, so each item carries
                        // at most one subscription from this view model.
                        gpu.PropertyChanged -= this.Gpu_PropertyChanged;
                    }

                    this.gpus = value;
                    foreach (var gpu in this.gpus)
                    {
                        gpu.PropertyChanged += this.Gpu_PropertyChanged;
                    }

                    // The new array changes the count and the validity, so the properties that
                    // depend on it are re-announced along with the array itself.
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069949));
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069896));
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069915));
                }
            }

            /// <summary>
            /// Gets the selected gpus.
            /// </summary>
            public IEnumerable<GpuInfo> SelectedGpus => this.Gpus.Where(z => z.IsSelected).Select(z => z.GpuInfo);

            /// <summary>
            /// Gets the selected gpu count.
            /// </summary>
            private int GetSelectedGpuCount() => this.Gpus.Count(z => z.IsSelected);

            /// <summary>
            /// Gets a value indicating whether is valid.
            /// </summary>
            public bool IsValid => GpuCatalog.IsValidCount(this.GetSelectedGpuCount());

            /// <summary>
            /// Gets a value indicating whether show validation message.
            /// </summary>
            public bool ShowValidationMessage => !this.IsValid;

            /// <summary>
            /// Gets or sets licensed max gpu count.
            /// </summary>
            public int LicensedMaxGpuCount
            {
                get => this.licensedMaxGpuCount;

                set
                {
                    if (this.licensedMaxGpuCount != value)
                    {
                        this.licensedMaxGpuCount = value;
                        // Changing the licensed maximum can show or hide the licence warning, so
                        // that property is announced again.
                        this.OnPropertyChanged(ResourceStrings4.GetString(1111069874));
                        this.OnPropertyChanged(ResourceStrings4.GetString(1111069836));
                    }
                }
            }

            /// <summary>
            /// Gets the warning pro edition visibile.
            /// </summary>
            public bool WarningProEditionVisibile => this.GetSelectedGpuCount() > this.LicensedMaxGpuCount;

            /// <summary>
            /// Gets the warning primary integrated visibile.
            /// </summary>
            public bool WarningPrimaryIntegratedVisibile =>
                this.Gpus.Single(z => z.IsPrimary).IsIntegrated && this.Gpus.Any(z => !z.IsIntegrated && !z.IsNotCompatible);

            /// <summary>
            /// The gpu_ on property changed.
            /// </summary>
            /// <param name="sender">
            /// The sender.
            /// </param>
            /// <param name="e">
            /// The e.
            /// </param>
            private void Gpu_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only selection changes alter the count-based properties, so other property
                // changes are ignored.
                if (e.PropertyName == ResourceStrings4.GetString(1111069921))
                {
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069896));
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069915));
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069796));
                }
            }

            /// <summary>
            /// The on property changed.
            /// </summary>
            /// <param name="name">
            /// The property name.
            /// </param>
            private void OnPropertyChanged(string name)
            {
                // Copies the handler first, so a subscriber removed between the check and the call
                // cannot leave a null delegate.
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }

                // Some notifications cascade into notifications for the properties derived from
                // them. Any new link in this chain must not lead back to an earlier name, or the
                // recursion never ends.
                if (name == ResourceStrings4.GetString(1111069915))
                {
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069836));
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069762));
                }
                else if (name == ResourceStrings4.GetString(1111069762))
                {
                    this.OnPropertyChanged(ResourceStrings4.GetString(1111069776));
                }
            }
        }
    }
}
