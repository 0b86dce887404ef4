/*
 * A wizard page that requires a scene file to be chosen before continuing. IsComplete is true once
 * CameraState.ScenePath is non-empty, and a view-model change to one property name raises the
 * completion-changed handlers. On first activation the page tries to pick a scene automatically,
 * first from the recent-project list and then from the project folder; the Browse button lets the
 * user choose one instead. TryLoadScene reads either camera XML or a calibration scene, checks it
 * against the current video layout and only then stores the path. GetNextPage builds the following
 * person-tracking page once and caches it.
 */
namespace App.CameraControls
{
    using cytaRia;
    using evveTix.Optics;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml;
    using System.Xml.XPath;

    public sealed partial class SceneSelectionPage : ComponentBase, IScenePage
    {
        private CameraState _viewModel;
        /// <summary>
        /// Set on the first activation that gets past the early return, so the automatic search
        /// runs at most once per page instance, even if it finds nothing.
        /// </summary>
        private bool _isLoaded = false;
        private IScenePage _nextPage;
        private EventHandler _completionChanged;

        public SceneSelectionPage()
        {
            InitializeComponent();
        }

        internal SceneSelectionPage(CameraState viewModel)
            : this()
        {
            SetViewModel(viewModel);

            this.DataContext = viewModel;

            GetViewModel().PropertyChanged += _viewModel_PropertyChanged;
        }

        private void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringTable.Get(563289655))
            {
                _completionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal CameraState GetViewModel() => _viewModel;

        private void SetViewModel(CameraState viewModel)
        {
            _viewModel = viewModel;
        }

        #region IScenePage

        string IScenePage.GetTitle()
            =>
            StringTable.Get(563318631);

        bool IScenePage.IsLastPage()
            =>
            false;

        void IScenePage.AddChangedHandler(EventHandler handler)
        {
        }

        void IScenePage.RemoveChangedHandler(EventHandler handler)
        {
        }

        void IScenePage.OnActivated()
        {
            // A scene already chosen, by browsing or by an earlier run, is never overwritten by
            // the automatic search.
            if (_isLoaded || !string.IsNullOrEmpty(GetViewModel().ScenePath))
            {
                return;
            }

            _isLoaded = true;

            string[] recentProjects = GetViewModel().ProjectMruList.GetItems().ToArray();

            if (recentProjects.Length == 0)
            {
                return;
            }

            // Only the first, most recent entry is tried directly as a scene file, and only if its
            // extension matches a calibration scene.
            string latest = recentProjects[0];

            if (FileTypeRegistry.CalibrationScene.IsMatchingExtension(latest) && TryLoadScene(latest, false))
            {
                return;
            }

            // Next, every recent calibration or action project is tried in list order; the first
            // one that loads wins.
            string[] projects = recentProjects
                .Where(path => FileTypeRegistry.CalibrationProject.IsMatchingExtension(path) || FileTypeRegistry.ActionProject.IsMatchingExtension(path))
                .ToArray();

            foreach (string project in projects)
            {
                if (TryLoadScene(project, false))
                {
                    return;
                }
            }

            // Last resort: search the current project's folder. If ProjectPath is null,
            // GetDirectoryName returns null and GetFiles throws, which the catch below turns into
            // a silent return.
            string folder = Path.GetDirectoryName(GetViewModel().ProjectPath);
            string[] files;

            try
            {
                // Results are grouped by extension in this order, so calibration project files are
                // tried before scene files and legacy calibration files.
                files = Directory.GetFiles(folder, StringTable.Get(563260251) + ProjectFileTypes.Calibration.Extension)
                    .Concat(Directory.GetFiles(folder, StringTable.Get(563260251) + FileTypeRegistry.CalibrationScene.Extension))
                    .Concat(Directory.GetFiles(folder, StringTable.Get(563260251) + ProjectFileTypes.LegacyCalibration.Extension))
                    .ToArray();
            }
            catch
            {
                return;
            }

            foreach (string file in files)
            {
                if (TryLoadScene(file, false))
                {
                    return;
                }
            }
        }

        IScenePage IScenePage.GetNextPage()
        {
            if (_nextPage == null)
            {
                // The import happens only when the page is first built; later calls return the
                // cached page even if ScenePath has changed since.
                if (FileTypeRegistry.CalibrationProject.IsMatchingExtension(GetViewModel().ScenePath))
                {
                    GetViewModel().ImportScene(GetViewModel().ScenePath);
                }

                if (!GetViewModel().IsMultiPersonTrackingAvailable)
                {
                    _nextPage = new SinglePersonPage(GetViewModel());
                }
                else
                {
                    _nextPage = new MultiPersonPage(GetViewModel());
                }
            }

            return _nextPage;
        }

        bool IScenePage.IsComplete()
            =>
            !string.IsNullOrEmpty(GetViewModel().ScenePath);

        void IScenePage.AddCompletionChangedHandler(EventHandler handler)
        {
            _completionChanged += handler;
        }

        void IScenePage.RemoveCompletionChangedHandler(EventHandler handler)
        {
            _completionChanged -= handler;
        }

        void IScenePage.OnDeactivated()
        {
        }

        #endregion

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            // The dialog is disposed before the scene is loaded; only its result and file name are
            // kept.
            using (FileOpenDialog dialog = FileOpenDialog.Create(ProjectFileTypes.CalibrationFiles, StringTable.Get(563289607)))
            {
                result = dialog.ShowDialog(Window.GetWindow(this));
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                TryLoadScene(fileName, true);
            }
        }

        /// <summary>
        /// Returns true and sets ScenePath only if the file parses and passes the layout check. Any
        /// exception, including the one thrown for an unrecognised extension, is caught and turned
        /// into false, with an error dialog shown only when showErrors is true.
        /// </summary>
        private bool TryLoadScene(string path, bool showErrors)
        {
            try
            {
                if (ProjectFileTypes.CameraXmlFiles.IsMatchExtension(path))
                {
                    List<Camera> cameras;

                    // DTD processing is ignored and no resolver is set, so the reader does not
                    // fetch external entities or documents.
                    using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                    {
                        cameras = Camera.Deserialize(new XPathDocument(reader));
                    }

                    GetViewModel().VideoLayout.CheckCompatibleWith(cameras);
                }
                else if (ProjectFileTypes.CalibrationFiles.IsMatchExtension(path))
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        SceneReader reader = new SceneReader(stream);

                        // Only the header is read, and its layout is checked against the current
                        // one.
                        reader.ReadHeader().VideoLayout.CheckCompatibleWith(GetViewModel().VideoLayout);
                    }
                }
                else
                {
                    throw new InvalidOperationException(StringTable.Get(563289800));
                }
            }
            catch (Exception ex)
            {
                if (showErrors)
                {
                    // UnwrapOne is applied to the exception before its message is formatted into
                    // the dialog text.
                    DialogService.ShowError(
                        Window.GetWindow(this),
                        StringTable.Get(563289774),
                        string.Format(StringTable.Get(563289777), ExceptionExtensions.UnwrapOne(ex).Message));
                }

                return false;
            }

            // Reached only when no exception occurred, so a failed attempt leaves the previous
            // ScenePath untouched.
            GetViewModel().ScenePath = path;

            return true;
        }
    }
}
