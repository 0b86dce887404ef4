/*
 * A wizard page where the user picks a camera or calibration file for a PlotViewModel scene. The
 * page counts as finished once the scene's ScenePath is non-empty. ChoicesReset may select a file
 * automatically, and ImportFromMocap_Click lets the user browse for one. Both go through
 * TryDeserializeCameraFile, which sets ScenePath only when the file loads and passes its
 * compatibility check. nextPage then builds the tracker page from the chosen scene. The IPlotHost
 * members read the scene, so the window must be built with the PlotViewModel constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using cytaRia;
using evveTix.Optics;

namespace ActorWardrobe
{
    public sealed partial class SceneSetupWindow : PlotHostBase, IPlotHost
    {
        /// <summary>
        /// Assigned only through SetScene from the PlotViewModel constructor, and read everywhere
        /// through GetScene.
        /// </summary>
        private PlotViewModel _scene;
        /// <summary>
        /// Marks that the automatic search has already run, so ChoicesReset searches at most once
        /// per window.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Caches the next page, so every read of nextPage returns the same instance and xan runs
        /// at most once.
        /// </summary>
        private IPlotHost _next;
        /// <summary>
        /// Backs the explicit IsFinishedChanged event and is raised from DataValue_PropertyChanged.
        /// </summary>
        private EventHandler IsFinishedChanged;

        public SceneSetupWindow()
        {
            InitializeComponent();
        }
        internal SceneSetupWindow(PlotViewModel project) : this()
        {
            SetScene(project);
            DataContext = project;
            GetScene().PropertyChanged += DataValue_PropertyChanged;
        }

        private void DataValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ScenePath affects IsFinished, so changes to any other property are ignored.
            if (e.PropertyName == "ScenePath")
                IsFinishedChanged?.Invoke(this, EventArgs.Empty);
        }

        internal PlotViewModel GetScene()
        {
            return _scene;
        }
        private void SetScene(PlotViewModel value)
        {
            _scene = value;
        }

        #region IPlotHost

        string IPlotHost.Title
        {
            get
            {
                return StringLookup.cpr(-2113651025);
            }
        }

        bool IPlotHost.CanUserGoBack
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// CanUserGoBack is always false, so handlers are discarded and the event never fires.
        /// </summary>
        event EventHandler IPlotHost.CanUserGoBackChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        void IPlotHost.ChoicesReset()
        {
            // Skips the search if a scene path is already chosen or the search has already been
            // attempted.
            if (_initialized || !string.IsNullOrEmpty(GetScene().ScenePath))
                return;

            // Set before searching, so a search that finds nothing is not repeated.
            _initialized = true;

            // Get all MRU project files
            var mruList = GetScene().ProjectMruList.swv().ToArray();
            if (mruList.Length == 0)
                return;

            // Check if last used project has calibration
            var cameraFile = mruList[0];
            // Only the most recent MRU entry is tried as a pip file.
            if (FileFormats.pip.IsMatchingExtension(cameraFile))
            {
                if (TryDeserializeCameraFile(cameraFile, false))
                    return;
            }

            //Look for camera files from other projects
            var cameraFiles = mruList.Where(f => FileFormats.pio.IsMatchingExtension(f) || FileFormats.piq.IsMatchingExtension(f)).ToArray();
            // The first file that loads successfully wins, and failures stay silent because errors
            // are not shown here.
            for (int i = 0; i < cameraFiles.Length; i++)
            {
                if (TryDeserializeCameraFile(cameraFiles[i], false))
                    return;
            }

            //Look for camera files in the same folder as project
            var dir = Path.GetDirectoryName(GetScene().wzu);
            string[] filesInProjectDirectory;
            try
            {
                // Collects matches for the three patterns in this order. Any exception while
                // listing the directory ends the search with nothing selected.
                filesInProjectDirectory = Directory.GetFiles(dir, StringLookup.cpr(-2113594733) + FileTypeRegistry.hxf.Extension)
                    .Concat(Directory.GetFiles(dir, StringLookup.cpr(-2113594733) + FileFormats.pip.Extension))
                    .Concat(Directory.GetFiles(dir, StringLookup.cpr(-2113594733) + FileTypeRegistry.hxg.Extension)).ToArray();
            }
            catch
            {
                return;
            }
            for (int i = 0; i < filesInProjectDirectory.Length; i++)
            {
                if (TryDeserializeCameraFile(filesInProjectDirectory[i], false))
                    return;
            }
        }

        IPlotHost IPlotHost.nextPage
        {
            get
            {
                if (_next == null)
                {
                    // For a pio path, xan is run once before the tracker page is created.
                    if (FileFormats.pio.IsMatchingExtension(GetScene().ScenePath))
                        GetScene().xan(GetScene().ScenePath);

                    // The tracker type is fixed at the first read of nextPage.
                    _next = GetScene().IsMultiPersonTrackingAvailable
                        ? (IPlotHost)new MultiPersonTracker(GetScene())
                        : new SinglePersonTracker(GetScene());
                }
                return _next;
            }
        }

        bool IPlotHost.IsFinished
        {
            get
            {
                return !string.IsNullOrEmpty(GetScene().ScenePath);
            }
        }
        event EventHandler IPlotHost.IsFinishedChanged
        {
            add
            {
                IsFinishedChanged += value;
            }
            remove
            {
                IsFinishedChanged -= value;
            }
        }

        void IPlotHost.IntegrationTest_Next()
        {
        }

        #endregion

        private void ImportFromMocap_Click(object sender, RoutedEventArgs e)
        {
            bool? result;
            string path;
            using (var dlg = FileOpenDialog.mso<FileType>(FileTypeRegistry.hxi, Strings.ImportAudio))
            {
                result = dlg.msv(Window.GetWindow(this));
                path = dlg.msp();
            }
            // The nullable result must be exactly true, so cancelling the dialog does nothing.
            if (result == true)
            {
                TryDeserializeCameraFile(path, true);
            }
        }

        /// <summary>
        /// Returns true only when loading and the compatibility check throw nothing. Any failure
        /// returns false and leaves ScenePath unchanged.
        /// </summary>
        private bool TryDeserializeCameraFile(string path, bool showMessageBoxOnError)
        {
            try
            {
                if (FileTypeRegistry.hxh.IsMatchExtension(path))
                {
                    var cameras = Camera.Deserialize(new System.Xml.XPath.XPathDocument(path));
                    GetScene().wzv.CheckCompatibleWith(cameras);
                }
                else if (FileTypeRegistry.hxi.IsMatchExtension(path))
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var reader = new CalibrationReader(stream);
                        reader.zta().VideoLayout.CheckCompatibleWith(GetScene().wzv);
                    }
                }
                else
                {
                    // An unrecognised extension fails through the same catch as a load error.
                    throw new InvalidOperationException(Strings.UnknownCameraFileFormat);
                }
            }
            catch (Exception ex)
            {
                if (showMessageBoxOnError)
                    MessageDialogs.eny(Window.GetWindow(this), Strings.ImportAudio, string.Format(Strings.MsgLoadingCameraFileFailed, ex.UnwrapOne().Message));
                return false;
            }

            // Assigned only after success. This makes IsFinished true and, if the scene reports
            // the change, raises IsFinishedChanged.
            GetScene().ScenePath = path;

            return true;
        }

    }
}
