using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.XPath;
using cytaRia;
using evveTix.Optics;

namespace App.Views
{
    public sealed class ScenePage : SettingsPanel, IObservableItem, System.Windows.Markup.IComponentConnector
    {
        private ProjectDocument model;

        private bool started;

        private IObservableItem nextPage;

        private EventHandler finished;

        private bool _contentLoaded;

        public ScenePage()
        {
            InitializeComponent();
        }

        internal ScenePage(ProjectDocument document) : this()
        {
            SetModel(document);
            this.DataContext = document;
            GetModel().PropertyChanged += new PropertyChangedEventHandler(OnModelPropertyChanged);
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ResourceStrings4.GetString(-194580597))
            {
                EventHandler handler = finished;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        internal ProjectDocument GetModel()
        {
            return model;
        }

        private void SetModel(ProjectDocument value)
        {
            model = value;
        }

        string IObservableItem.GetLabel2()
        {
            return ResourceStrings4.GetString(-194623243);
        }

        bool IObservableItem.IsActive()
        {
            return false;
        }

        void IObservableItem.AddStateChanged(EventHandler handler)
        {
        }

        void IObservableItem.RemoveStateChanged(EventHandler handler)
        {
        }

        void IObservableItem.Start()
        {
            if (started || !string.IsNullOrEmpty(GetModel().ScenePath))
            {
                return;
            }
            started = true;
            string[] recentFiles = GetModel().ProjectMruList.GetPaths().ToArray();
            if (recentFiles.Length == 0)
            {
                return;
            }
            string firstFile = recentFiles[0];
            if (ProjectFileTypes2.CalibrationProject.IsMatchingExtension(firstFile))
            {
                if (TryLoadScene(firstFile, false))
                {
                    return;
                }
            }
            string[] actionProjects = recentFiles
                .Where(path => ProjectFileTypes2.ActionProject.IsMatchingExtension(path) || ProjectFileTypes2.ActionProjectLegacy.IsMatchingExtension(path))
                .ToArray();
            for (int i = 0; i < actionProjects.Length; i++)
            {
                if (TryLoadScene(actionProjects[i], false))
                {
                    return;
                }
            }
            string directory = Path.GetDirectoryName(GetModel().ProjectPath);
            string[] candidates;
            try
            {
                candidates = Directory.GetFiles(directory, ResourceStrings4.GetString(-194574538) + FileTypes.PrimaryFileType.Extension)
                    .Concat(Directory.GetFiles(directory, ResourceStrings4.GetString(-194574538) + ProjectFileTypes2.CalibrationProject.Extension))
                    .Concat(Directory.GetFiles(directory, ResourceStrings4.GetString(-194574538) + FileTypes.SecondaryFileType.Extension))
                    .ToArray();
            }
            catch
            {
                return;
            }
            for (int i = 0; i < candidates.Length; i++)
            {
                if (TryLoadScene(candidates[i], false))
                {
                    return;
                }
            }
        }

        IObservableItem IObservableItem.Duplicate()
        {
            if (nextPage == null)
            {
                if (ProjectFileTypes2.ActionProject.IsMatchingExtension(GetModel().ScenePath) || ProjectFileTypes2.CalibrationProject.IsMatchingExtension(GetModel().ScenePath))
                {
                    GetModel().LoadProject(GetModel().ScenePath);
                }
                if (!GetModel().IsMultiPersonTrackingAvailable)
                {
                    nextPage = new ActorAppearancePage(GetModel());
                }
                else
                {
                    nextPage = new ProjectView(GetModel());
                }
            }
            return nextPage;
        }

        bool IObservableItem.IsRunning()
        {
            return !string.IsNullOrEmpty(GetModel().ScenePath);
        }

        void IObservableItem.AddFinished(EventHandler handler)
        {
            finished += handler;
        }

        void IObservableItem.RemoveFinished(EventHandler handler)
        {
            finished -= handler;
        }

        void IObservableItem.Stop()
        {
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;
            using (FileOpenDialogWrapper dialog = FileOpenDialogWrapper.Create<FileType>(FileTypes.AllFileGroup, ResourceStrings4.GetString(-194580581)))
            {
                result = dialog.ShowDialog(Window.GetWindow(this));
                fileName = dialog.GetFileName();
            }
            if (result.GetValueOrDefault())
            {
                TryLoadScene(fileName, true);
            }
        }

        private bool TryLoadScene(string path, bool showErrors)
        {
            try
            {
                if (FileTypes.PrimaryFileGroup.IsMatchExtension(path))
                {
                    XPathDocument document;
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(path, settings))
                    {
                        document = new XPathDocument(reader);
                    }
                    List<Camera> cameras = Camera.Deserialize(document);
                    GetModel().videoLayout.CheckCompatibleWith(cameras);
                }
                else if (FileTypes.AllFileGroup.IsMatchExtension(path))
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        ProjectReader reader = new ProjectReader(stream);
                        reader.ReadHeader().VideoLayout.CheckCompatibleWith(GetModel().videoLayout);
                    }
                }
                else
                {
                    throw new InvalidOperationException(ResourceStrings4.GetString(-194580530));
                }
            }
            catch (Exception ex)
            {
                if (showErrors)
                {
                    MessageDialog.ShowError(Window.GetWindow(this), ResourceStrings4.GetString(-194580508), string.Format(ResourceStrings4.GetString(-194580491), ExceptionExtensions.UnwrapOne(ex).Message));
                }
                return false;
            }
            GetModel().ScenePath = path;
            return true;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ixmeDex;component/aw.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if (connectionId == 1) {
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BrowseButton_Click);
                return;
            }
            this._contentLoaded = true;
        }
    }
}
