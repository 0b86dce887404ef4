/*
 * Lists live tracking sources found by network discovery, lets the user pick one source together
 * with its children, checks that pick against the scene's cameras, and loads it. Discovery starts
 * in the constructor when any network adapter exists. Host-change notifications are queued onto
 * the context dispatcher, which rebuilds the item list and selects a default item. Every
 * IsSelected change on an item goes through OnSelectionChanged, which spreads the selection to
 * children, clears other items, recomputes the warning and refreshes the OK command. OK loads the
 * selection with a retry prompt, then closes the window and raises Completed.
 */
using cytaRia;
using evveTix.Optics;
using cymeRo.Communication;
using cymeRo.Communication.AdvertisingAndDiscovery;
using cymeRo.Communication.Realtime;
using zensaNix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace evveTix.MotionCapture.Realtime
{
    internal sealed class LiveSourcesViewModel : ViewModelBase, IDisposable
    {
        private static readonly TraceWriter TraceWriter = new TraceWriter(typeof(LiveSourcesViewModel));
        private readonly LiveSourcesManager _liveSourcesManager;
        private RemoteHostDiscoverer<LiveSourceInfo> _discoverer;
        /// <summary>
        /// Starts as an empty array so IsLiveSourceListEmpty and SelectedSources work before
        /// discovery reports any host.
        /// </summary>
        private IReadOnlyList<LiveSourceItem> _liveSourceList = new LiveSourceItem[0];
        private MocapContext _mocapContext;
        /// <summary>
        /// Becomes true only after LoadSources returns without throwing; IsApplying reports it.
        /// </summary>
        private bool _done;
        private string _warning;
        private readonly DelegateCommand _okCommand;
        private readonly DelegateCommand _closeCommand;
        /// <summary>
        /// Raised only after a successful load, once the window has been closed.
        /// </summary>
        public EventHandler Completed;
        /// <summary>
        /// Setting a child's IsSelected inside OnSelectionChanged raises PropertyChanged again and
        /// re-enters it; this flag makes those nested calls return at once.
        /// </summary>
        private bool _inSelectionUpdate;

        public LiveSourcesViewModel(LiveSourcesManager manager, MocapContext mocapContext)
        {
            _liveSourcesManager = manager;

            _mocapContext = mocapContext;

            _okCommand = new DelegateCommand(() =>
            {
                // Repeats the CanExecuteOK conditions, because the command can run without its
                // can-execute state being queried again.
                if (HasWarning) 
                    return;

                // The snapshot gives every retry the same set of sources.
                var selectedSources = SelectedSources.ToArray();
                if (!CollectionChecks.AtLeastOneItem(selectedSources)) 
                    return;

                _done = false;

                bool retry = false;
                // A failure asks the user whether to retry. Yes runs LoadSources again, No ends
                // the loop with _done false and the window left open.
                do
                {
                    try
                    {
                        _liveSourcesManager.LoadSources(selectedSources);
                        _done = true;
                    }
                    catch (Exception ex)
                    {
                        retry = MessageBox.Show("Setup tracking failed." + Environment.NewLine + ex.Message + Environment.NewLine + "Retry?", "Tracking Failed", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                    }
                }
                while (!_done && retry);

                if (_done)
                {
                    // Closing disposes this view model through CloseWindowForViewModel, so the
                    // discoverer is already torn down when Completed handlers run.
                    CloseWindowForViewModel(this);
                    RaiseEvent(Completed);
                }
            },
            () => CanExecuteOK());

            _closeCommand = new DelegateCommand(() => CloseWindowForViewModel(this), null);


            // With no adapters, no discoverer is created, and AskForDiscoveredHosts then falls
            // back to an empty list.
            var adapters = NetworkAdapterInfo.All;
            if (adapters.Length != 0)
                StartDiscovery(adapters);
        }

        private bool CanExecuteOK()
        {
            return SelectedSources.Any() && !HasWarning;
        }

        public bool StartDiscovery(NetworkAdapterInfo[] adapters)
        {
            _discoverer = LiveHello.CreateDiscoverer(adapters, null);
            // The handler is attached before UpdateHosts, so host changes caused by that first
            // query are received.
            _discoverer.AddHostsChanged(DiscovererOnHostDiscovered);

            return _discoverer.UpdateHosts(null);
        }

        private static IEnumerable<Window> AllWindows => Application.Current.Windows.Cast<Window>();

        private void CloseWindowForViewModel(object viewModel)
        {
            // If several open windows are bound to this view model, the last one in the
            // application's window list is closed.
            var window = AllWindows.LastOrDefault(w => w.DataContext == viewModel);
            if (window == null)
                return;

            window.Close();

            // Disposes the view model after its window is closed, which unhooks and disposes the
            // discoverer.
            DisposableHelper.SafeDispose(window.DataContext);
        }

        private void DiscovererOnHostDiscovered(object sender, EventArgs e)
        {
            // Queues the refresh on the context's dispatcher without waiting, so the list rebuild
            // and its property notifications run there rather than inside the discoverer's
            // callback.
            _mocapContext.Dispatcher.BeginInvoke(new Action(() => AskForDiscoveredHosts()));
        }

        public void Dispose()
        {
            // Setting the field to null below lets a second Dispose call do nothing.
            if (_discoverer != null)
            {
                _discoverer.RemoveHostsChanged(DiscovererOnHostDiscovered);
                _discoverer.Dispose();
                _discoverer = null;
            }
        }

        internal bool IsApplying()
        {
            return _done;
        }

        private void SetDone(bool value)
        {
            _done = value;
        }

        public string WarningMessage
        {
            get => _warning;
            private set
            {
                // HasWarning is derived from _warning, so it is notified only when the message
                // actually changes.
                if (SetPropertyValue(value, ref _warning, nameof(WarningMessage)))
                    OnPropertyChanged(nameof(HasWarning));
            }
        }

        public bool HasWarning => !string.IsNullOrEmpty(_warning);

        public IReadOnlyList<LiveSourceItem> LiveSourceList
        {
            get => _liveSourceList;
            // IsLiveSourceListEmpty is derived from the list, so both names are passed for
            // notification.
            private set => SetPropertyValue(value, ref _liveSourceList, nameof(LiveSourceList), nameof(IsLiveSourceListEmpty));
        }

        public bool IsLiveSourceListEmpty => !LiveSourceList.Any();

        public ICommand OkCommand => _okCommand;
        public ICommand CloseCommand => _closeCommand;

        /// <summary>
        /// Deferred query, evaluated again against the current list on each enumeration.
        /// </summary>
        private IEnumerable<LiveSourceInfo> SelectedSources => LiveSourceList.Where(si => si.IsSelected).Select(si => si.Info);

        internal sealed class LiveSourceItem : ViewModelBase
        {
            private readonly LiveSourceInfo _info;
            private readonly bool _hasCompatibleVersion;
            private readonly bool _hasRightChildrenCount;
            private readonly string _warning;
            private bool _isSelected;

            /// <summary>
            /// Compatibility is fixed at construction using the camera count passed in. The version
            /// failure takes precedence; for example, ChildrenCount 3 with cameraCount 4 gives
            /// "parent of only 3 cameras while there are 4".
            /// </summary>
            public LiveSourceItem(LiveSourceInfo info, int cameraCount)
            {
                _info = info;
                _hasCompatibleVersion = LiveHello.IsProtocolVersion(info.APIVersion);
                _hasRightChildrenCount = info.ChildrenCount == cameraCount;

                if (!HasCompatibleVersion)
                {
                    _warning = "Tracker is not compatible with this application";
                }
                else if (!HasRightChildrenCount)
                {
                    _warning = string.Format("This tracker is parent of only {0} cameras while there are {1}", info.ChildrenCount, cameraCount);
                }
            }

            public LiveSourceInfo Info => _info;
            public bool HasCompatibleVersion => _hasCompatibleVersion;
            public bool HasRightChildrenCount => _hasRightChildrenCount;
            public string WarningMessage => _warning;
            public bool HasWarning => !string.IsNullOrEmpty(WarningMessage);
            public string Name => string.IsNullOrEmpty(Info.HostName) ? "Unknown" : Info.HostName;
            /// <summary>
            /// A parent shows "Hub", a child with OrderIndexAmongSiblings 2 shows "Cam2", and any
            /// other source has no tag.
            /// </summary>
            public string Tag => !Info.IsParent ? (Info.IsChild ? "Cam" + Info.OrderIndexAmongSiblings.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : null) : "Hub";
            public bool HasTag => Info.IsParent || Info.IsChild;
            public string IPAddress => _info.IPAddress.ToString();
            public string APIVersion => _info.APIVersion.ToString();
            public bool IsParent => _info.IsParent;
            public int ExpectedChildrenCount => _info.ChildrenCount;
            /// <summary>
            /// Children are never enabled themselves; they become selected only through their
            /// parent in OnSelectionChanged.
            /// </summary>
            public bool IsEnabled => HasCompatibleVersion && HasRightChildrenCount && !Info.IsChild;

            public bool IsSelected
            {
                get => _isSelected;
                set => SetPropertyValue(value, ref _isSelected, nameof(IsSelected));
            }
        }

        private LiveSourceItem CreateLiveSourceInfoWrapper(LiveSourceInfo info, int cameraCount)
        {
            var result = new LiveSourceItem(info, cameraCount);
            // Every property change of the item reaches the handler, which keeps only IsSelected.
            result.PropertyChanged += ChildOnSelectionChanged;
            return result;
        }

        private void ChildOnSelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(LiveSourceItem.IsSelected))
                return;

            OnSelectionChanged((LiveSourceItem)sender);
        }

        private void OnSelectionChanged(LiveSourceItem trigger)
        {
            if (_inSelectionUpdate)
                return;

            _inSelectionUpdate = true;

            try
            {
                // Children of the trigger copy its state. When the trigger becomes selected, every
                // other non-child item is cleared; when it is deselected, those items are left as
                // they are.
                foreach (var item in LiveSourceList)
                {
                    if (trigger.Info.IsParentOf(item.Info))
                    {
                        item.IsSelected = trigger.IsSelected;
                        continue;
                    }

                    if (trigger.IsSelected && item != trigger)
                        item.IsSelected = false;
                }
            }
            finally
            {
                _inSelectionUpdate = false;
            }

            // Runs once after the whole cascade, not once for each nested change.
            RecomputeWarning();
            _okCommand.InvalidateCanExecute();
        }

        private void RecomputeWarning()
        {
            var selectedSources = SelectedSources.ToArray();
            if (!CollectionChecks.AtLeastOneItem(selectedSources))
            {
                // An empty list gives no message, so nothing is shown before any host is found; OK
                // stays disabled because nothing is selected.
                WarningMessage = LiveSourceList.Any() ? "No source is selected." : null;
                return;
            }

            // Example: two selected sources with CameraCount 2 and 1 give 3, so the scene must
            // hold exactly 3 cameras.
            var count = selectedSources.Sum(s => s.CameraCount);
            var cameras = _mocapContext.Scene.Cameras;
            if (count != cameras.Count)
            {
                WarningMessage = "Selected tracker(s) camera count does not match.";
                return;
            }

            // Resolution is compared only when more than one camera is involved, and only the
            // first scene camera against the first selected source. For example, 1280x720 against
            // 640x480 produces the message.
            if (count > 1)
            {
                var camera = cameras.First();
                var cameraResolutionWidth = camera.ResolutionWidth;
                var cameraResolutionHeight = camera.ResolutionHeight;

                var first = selectedSources.First();
                var valueResolutionWidth = first.CameraResolutionWidth;
                var valueResolutionHeight = first.CameraResolutionHeight;

                if (cameraResolutionWidth != valueResolutionWidth || cameraResolutionHeight != valueResolutionHeight)
                {
                    WarningMessage = string.Format("Camera resolution does not match. Current setup is {0}x{1} while with this selection it would be {2}x{3}.",
                        cameraResolutionWidth, cameraResolutionHeight, valueResolutionWidth, valueResolutionHeight)
                        + " Adjust Camera settings if you wish to continue anyway.";

                    return;
                }
            }

            WarningMessage = null;
        }

        private void AskForDiscoveredHosts()
        {
            // A missing discoverer or host list gives an empty array, and null entries are
            // dropped.
            var updatedList = _discoverer?.GetHosts().EmptyIfNull().ExcludeNulls().ToArray() ?? new LiveSourceInfo[0];
            RefreshDiscoveredHosts(updatedList);
        }

        private void RefreshDiscoveredHosts(LiveSourceInfo[] updatedDiscoveredList)
        {
            // Collects the infos of items the user left unselected, so the default pick below does
            // not choose them again.
            var selectedList = LiveSourceList?.Where(w => !w.IsSelected).Select(w => w.Info).ToArray() ?? new LiveSourceInfo[0];

            // Each new item is built with the current scene camera count and starts unselected.
            LiveSourceList = updatedDiscoveredList.Select(si => CreateLiveSourceInfoWrapper(si, _mocapContext.Scene.Cameras.Count)).ToArray();

            if (!LiveSourceList.Any(ss => ss.IsSelected))
            {
                // Example: the old list had A unselected and B selected, and the new list has
                // enabled A, B and C; A is skipped and B is picked. Selecting it runs the cascade,
                // which also selects its children and recomputes the warning.
                var first = LiveSourceList.FirstOrDefault(ss => ss.IsEnabled && !ss.Info.IsChild && !selectedList.Contains(ss.Info));
                if (first != null)
                    first.IsSelected = true;
            }
        }
    }
}
