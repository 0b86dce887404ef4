/*
 * Lets the user pick live sources found on the machine's network adapters and start streaming from
 * them. When any adapter exists, the constructor starts a monitor; its change events are posted to
 * the session dispatcher, where root sources are rebuilt into item view models and given a default
 * selection. Each selection change propagates to children, clears other roots, then recomputes a
 * warning against the loaded scene that gates the OK command. OK starts the selected sources,
 * retrying while the user agrees, then closes the window and raises Completed; Dispose detaches
 * and releases the monitor.
 */
using cytaRia;
using zensaNix;
using cymeRo.Communication;
using cymeRo.Communication.Realtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;


internal sealed class LiveSourceSelectionViewModel : ViewModelBase, IDisposable
{
    private static readonly TraceWriter _trace = new TraceWriter(typeof(LiveSourceSelectionViewModel));

    // dependencies
    private readonly LiveSourceGroup _main;
    private readonly MotionCaptureSession _dataEditor;

    // observables
    private LiveSourceMonitor<LiveSourceInfo> _realtimeListeners;
    /// <summary>
    /// Starts as an empty array rather than null so IsLiveSourceListEmpty and CheckWarnings can
    /// call Any() before the first discovery update arrives.
    /// </summary>
    private IReadOnlyList<LiveSourceItem> _liveSourceList = new LiveSourceItem[0];
    private bool _isApplied;
    private string _warningMessage;
    /// <summary>
    /// Raised by OnOk only after the sources started and the window bound to this instance was
    /// closed.
    /// </summary>
    public EventHandler Completed;

    // commands
    private readonly DelegateCommand _okCommand;
    private readonly DelegateCommand _closeCommand;

    // locals
    private bool _dontHandleLiveSourceSelectionChange;


    //--- constructor ---//
    public LiveSourceSelectionViewModel(LiveSourceGroup c, MotionCaptureSession d)
    {
        _main = c;
        _dataEditor = d;

        _okCommand = new DelegateCommand(OnOk, CanOk);
        _closeCommand = new DelegateCommand(OnClose);

        // With no adapters the monitor stays null, so the list stays empty and OK can never be
        // enabled.
        NetworkAdapterInfo[] interfaces = NetworkAdapterInfo.All;
        if (interfaces.Length > 0) {
            StartMonitoring(interfaces);
        }
    }


    private bool CanOk()
    {
        // OK needs at least one selected item and no warning; CheckWarnings clears the warning
        // only when the selected camera count and resolution agree with the scene.
        return GetSelectedLiveSources().Any() && !HasWarning;
    }


    public bool StartMonitoring(NetworkAdapterInfo[] interfaces)
    {
        // Subscribing before ReplaceEntries lets any change notification raised while the entries
        // are filled reach the handler; the method returns whatever ReplaceEntries reports.
        _realtimeListeners = LiveSourceFactory.CreateSourceList(interfaces, null);
        _realtimeListeners.SubscribeChanged(RealtimeListeners_LocalIPChanged);
        return _realtimeListeners.ReplaceEntries(null);
    }


    public void Dispose()
    {
        // Clearing the field after disposal makes a second Dispose call do nothing.
        if (_realtimeListeners != null) {
            _realtimeListeners.UnsubscribeChanged(RealtimeListeners_LocalIPChanged);
            _realtimeListeners.Dispose();
            _realtimeListeners = null;
        }
    }


    internal bool GetAppliedState() { return _isApplied; }
    private void SetAppliedState(bool value) { _isApplied = value; }



    /// <summary>
    /// Hints what the user can do to resolve the problem when conflictions or issues occur. 
    /// </summary>
    public string WarningMessage {
        get { return _warningMessage; }
        private set {
            // HasWarning is derived from this field, so its notification is raised too when
            // SetPropertyValue reports a change.
            if(SetPropertyValue(value, ref _warningMessage)) {
                OnPropertyChanged(nameof(HasWarning));
            }
        }
    }


    public bool HasWarning { get { return !string.IsNullOrEmpty(_warningMessage); } }

    /// <summary>
    /// List of live sources.
    /// </summary>
    public IReadOnlyList<LiveSourceItem> LiveSourceList {
        get { return _liveSourceList; }
        // IsLiveSourceListEmpty is derived from this list, so both property names are notified
        // together.
        private set { SetPropertyValue(value, ref _liveSourceList, nameof(LiveSourceList), nameof(IsLiveSourceListEmpty)); }
    }


    public bool IsLiveSourceListEmpty {
        get { return !LiveSourceList.Any(); }
    }

    public ICommand OkCommand {
        get { return _okCommand; }
    }


    public ICommand CloseCommand {
        get { return _closeCommand; }
    }


    private IEnumerable<LiveSourceInfo> GetSelectedLiveSources()
    {
        // Evaluated lazily, so each enumeration reads the items' current IsSelected values.
        return LiveSourceList
            .Where(x => x.IsSelected)
            .Select(x => x.Info);
    }
    private void OnOk()
    {
        // Repeats the CanOk checks because the command can still be executed without consulting
        // CanExecute.
        if (HasWarning) {
            return;
        }

        LiveSourceInfo[] liveSources = GetSelectedLiveSources().ToArray();
        if (liveSources.Length == 0) {
            return;
        }

        SetAppliedState(false);
        // Loop trace: on success the applied state becomes true and the loop ends; on an exception
        // a Yes answer sets keepTrying and StartSources runs again, while No ends the loop with
        // the window still open.
        bool keepTrying = false;
        do {
            try {
                //start live streaming here
                _main.StartSources(liveSources);
                SetAppliedState(true);
            } catch (Exception exception) {
                keepTrying = MessageBox.Show(
                    "Connection to one of the selected live sources has failed:"
                        + Environment.NewLine + exception.Message
                        + Environment.NewLine + "Do you want try again?",
                    "Error",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question
                ) == MessageBoxResult.Yes;
            }
        } while (!GetAppliedState() & keepTrying);

        if(GetAppliedState()) {
            CloseThisWindow(this);
            this.RaiseEvent(Completed);
        }
    }


    private IEnumerable<Window> EnumApplicationWindows()
    {
        return Application.Current.Windows.Cast<Window>();
    }


    private void CloseThisWindow(object dataContext)
    {
        // DataContext is compared by reference; LastOrDefault takes the last matching window in
        // the application's window collection.
        Window foundWindow = EnumApplicationWindows().LastOrDefault(x => (x.DataContext == dataContext));
        if (foundWindow != null) {
            foundWindow.Close();
            // The window's data context is this view model, so closing also disposes it and
            // detaches the monitor.
            DisposableHelper.SafeDispose(foundWindow.DataContext);
        }
    }

    private void OnClose()
    {
        CloseThisWindow(this);
    }

    private void RealtimeListeners_LocalIPChanged(object sender, EventArgs e)
    {
        // Change events may come from another thread; BeginInvoke queues the rebuild on the
        // session dispatcher without blocking the sender.
        _dataEditor.Dispatcher.BeginInvoke(new Action(OnLocalIPChanged));
    }

    private void ApplyFoundSources(LiveSourceInfo[] liveSources)
    {
        // Captures the infos the user had left unselected before the list is replaced, so the
        // default selection below skips them.
        LiveSourceInfo[] unselectedSources = (LiveSourceList ?? new LiveSourceItem[0])
            .Where(x => !x.IsSelected)   // keep only unselected items
            .Select(x => x.Info)
            .ToArray();

        LiveSourceList = liveSources
            .Select((x) => {
                // initialize item data and return view-model
                int childCount = SourceInfoExtensions.CountChildren(liveSources, x);
                LiveSourceItem vm = CreateItemViewModelFor(x, childCount);
                return vm;
            })
            .ToArray();

        if (!LiveSourceList.Any(x => x.IsSelected)) {
            // if none is selected, select the first one that is selectable
            var selectableItem = LiveSourceList.FirstOrDefault(x => x.IsEnabled && !x.Info.IsChild && !unselectedSources.Contains(x.Info));
            if (selectableItem != null) {
                selectableItem.IsSelected = true;
            }
        }
    }

    /// <summary>
    /// The index parameter receives the child count computed in ApplyFoundSources.
    /// </summary>
    private LiveSourceItem CreateItemViewModelFor(LiveSourceInfo info, int index)
    {
        // create view-model
        LiveSourceItem vm = new LiveSourceItem(info, index);

        // handle selection
        vm.PropertyChanged += LiveSourceItemViewModel_PropertyChanged;
        return vm;
    }

    private void LiveSourceItemViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(LiveSourceItem.IsSelected)) {
            OnSelectionChanged((LiveSourceItem)sender);
        }
    }

    private void OnSelectionChanged(LiveSourceItem vm)
    {
        // avoid re-entrance
        if (_dontHandleLiveSourceSelectionChange) {
            return;
        }

        // handle selection
        _dontHandleLiveSourceSelectionChange = true;
        try {
            foreach (LiveSourceItem item in LiveSourceList) {
                // Children follow their parent's state; selecting a root clears every other
                // non-child item. For example, selecting a master with two slaves selects both
                // slaves and deselects any other root.
                if (vm.Info.IsParentOf(item.Info)) {
                    item.IsSelected = vm.IsSelected;
                } else if (vm.IsSelected && item != vm) {
                    item.IsSelected = false;
                }
            }
        } finally {
            // Reset in finally so a throwing setter cannot leave selection handling disabled for
            // good.
            _dontHandleLiveSourceSelectionChange = false;
        }

        CheckWarnings();
        _okCommand.InvalidateCanExecute();
    }



    private void CheckWarnings()
    {
        // check if incompatibilities exist between selected sources and current project data
        LiveSourceInfo[] selecteds = GetSelectedLiveSources().ToArray();
        if (!selecteds.Any()) {
            // An empty list yields no warning, which still keeps OK disabled because nothing is
            // selected.
            WarningMessage = (LiveSourceList.Any() ? "Select one live source" : null);
            return;
        }

        // Summed across all selected items; for example, CameraCount values 1 and 2 give 3, which
        // must equal the scene's camera count.
        int selectedCameraCount = selecteds.Sum(x => x.CameraCount);
        if( selectedCameraCount != _dataEditor.Scene.Cameras.Count) {
            WarningMessage = "Live cameras count does not match the project one.";
            return;
        }

        // With a single camera no resolution check is made.
        if (selectedCameraCount > 1) {
            // check resolutions of live sources and current project data
            // they must match
            var curCam = _dataEditor.Scene.Cameras.First();
            int width = curCam.ResolutionWidth;
            int height = curCam.ResolutionHeight;

            var firstSelectedCam = selecteds.First();
            int realWidth = firstSelectedCam.CameraResolutionWidth;
            int realHeight = firstSelectedCam.CameraResolutionHeight;
            // Portrait sources report width and height swapped; for example, a portrait 1080x1920
            // source is compared as 1920x1080.
            if (firstSelectedCam.IsPortrait) {
                int swap = realHeight;
                realHeight = realWidth;
                realWidth = swap;
            }

            if (width != realWidth || height != realHeight) {
                WarningMessage = string.Format("Resolution {0}x{1} doesn't match the current loaded project {2}x{3}.", realWidth, realHeight, width, height) +
                    "\r\n" +
                    "To fix this, you can:\r\n" +
                    "-Calibrate the live cameras and replicate the calibration data in the project file.\r\n" +
                    "-Change the resolution of the cameras in the project file using cymeRo application.";
                return;
            }
        }

        WarningMessage = null;
    }



    private void OnLocalIPChanged()
    {
        // Only root sources are listed, ordered by sort key; a null monitor yields an empty array,
        // which clears the list.
        LiveSourceInfo[] currentSources = _realtimeListeners != null ? SourceInfoExtensions.OrderBySortKey(SourceInfoExtensions.FilterRootSources(_realtimeListeners.GetEntryItems())).ToArray() : new LiveSourceInfo[0];
        ApplyFoundSources(currentSources);
    }


    /// <summary>
    /// Represents live sources discovered in the network.
    /// </summary>
    internal sealed class LiveSourceItem : ViewModelBase
    {
        private readonly LiveSourceInfo _info;
        private readonly bool _hasCompatibleVersion;
        private readonly bool _hasRightChildrenCount;
        private readonly string _warningMessage;
        private bool _isSelected;

        /// <summary>
        /// Warnings are computed once at construction; an incompatible version takes precedence
        /// over a child-count mismatch.
        /// </summary>
        public LiveSourceItem(LiveSourceInfo info, int selectedListCount)
        {
            _info = info;
            _hasCompatibleVersion = LiveSourceFactory.IsCurrentVersion(info.APIVersion);
            _hasRightChildrenCount = (info.ChildrenCount == selectedListCount);

            if (!HasCompatibleVersion) {
                _warningMessage = "Capture software version is not compatible with this project.";
            } else if (!HasRightChildrenCount) {
                _warningMessage = string.Format("This device has {0} cameras but you are using {1} cameras.", info.ChildrenCount, selectedListCount);
            }
        }


        public LiveSourceInfo Info { get { return _info; } }
        public bool HasCompatibleVersion { get { return _hasCompatibleVersion; } }
        public bool HasRightChildrenCount { get { return _hasRightChildrenCount; } }
        public string WarningMessage { get { return _warningMessage; } }
        public bool HasWarning { get { return !string.IsNullOrEmpty(WarningMessage); } }
        public string Name { get { return string.IsNullOrEmpty(Info.HostName) ? "(Unnamed)" : Info.HostName; } }
        public string Tag {
            get {
                // The child's sibling index is formatted with the invariant culture, so the label
                // does not vary by locale.
                if (Info.IsParent) { return "(Master)"; }
                else if (Info.IsChild) { return "(Slave)" + Info.OrderIndexAmongSiblings.Value.ToString(CultureInfo.InvariantCulture); }
                else { return null; }
            }
        }
        public bool HasTag { get { return Info.IsParent || Info.IsChild; } }

        /// <summary>
        /// IP Address in the form of 10.0.0.1
        /// </summary>
        public string IPAddress { get { return Info.IPAddress.ToString(); } }

        public string APIVersion { get { return Info.APIVersion.ToString(); } }

        public bool IsParent { get { return Info.IsParent; } }
        public int ExpectedChildrenCount { get { return Info.ChildrenCount; } }
        /// <summary>
        /// Child items are never enabled directly; they can only be selected through their parent.
        /// </summary>
        public bool IsEnabled { get { return (HasCompatibleVersion && HasRightChildrenCount && !Info.IsChild); } }

        public bool IsSelected {
            get { return _isSelected; }
            // The resulting PropertyChanged notification is what drives the outer view model's
            // OnSelectionChanged.
            set { SetPropertyValue(value, ref _isSelected); }
        }
    }
}
