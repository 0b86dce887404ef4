/*
 * WPF views for a tracking workflow. A tracking panel enables its two action buttons and a depth
 * checkbox from the EditorSession in its DataContext, and shows errors from those actions in a
 * dialog. A converter builds a text label from an AngleConverter. ScenePickerPanel is a hosted
 * page that picks a scene file, validates it against the model's cameras or video layout, stores
 * it in ScenePath and builds the next page. ScenePath both gates moving on and, through the
 * model's PropertyChanged, raises the page's content-changed event. ActionRunnerView runs a
 * command on an ActionContext.
 */
using System;
using System.Linq;
using System.Windows;
namespace App.Views
{
    public sealed partial class TrackingPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Raised by the open-project button; the panel opens nothing itself, so listeners must
        /// handle it.
        /// </summary>
        public event System.EventHandler ProjectOpenRequested;

        public event System.EventHandler ProjectSettingsRequested;

        public TrackingPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both action buttons are enabled only when a session exists, its video is open and it is
        /// not processing. With no session the method returns early and the depth checkbox keeps
        /// its current visibility.
        /// </summary>
        public void UpdateCommandState()
        {
            bool canRun = this.GetSession() != null && this.GetSession().IsVideoOpen && !this.GetSession().IsProcessing;
            this.secondActionButton.IsEnabled = canRun;
            this.firstActionButton.IsEnabled = canRun;
            if (this.GetSession() == null)
            {
                return;
            }
            // The camera count is checked first, so a scene with two or more cameras shows the
            // checkbox whatever IsDepthVideo says; a one-camera, non-depth scene collapses it.
            if (this.GetSession().Scene.Cameras.Count >= 2)
            {
                this.depthCheckBox.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            if (this.GetSession().Scene.IsDepthVideo)
            {
                this.depthCheckBox.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            this.depthCheckBox.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// A hard cast: a DataContext of another type throws InvalidCastException, while a null
        /// DataContext gives null.
        /// </summary>
        private EditorSession GetSession()
        {
            return (EditorSession) this.DataContext;
        }

        private void OnSecondActionClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Repeats the IsProcessing guard from UpdateCommandState, so a click that lands before
            // the buttons are refreshed does nothing.
            if (this.GetSession().IsProcessing)
            {
                return;
            }
            try
            {
                this.GetSession().loz();
            }
            catch (System.Exception ex)
            {
                // Exceptions do not escape the click handler; the message of the exception after
                // one UnwrapOne step is shown in a dialog owned by the containing window.
                System.Windows.Window owner = System.Windows.Window.GetWindow(this);
                string caption = StringTable.pxg(1111070016);
                string message = cytaRia.ExceptionExtensions.UnwrapOne(ex).Message;
                DialogService.xxi(owner, caption, message);
            }
        }

        /// <summary>
        /// Same guard and error reporting as the second action, but calls lpa.
        /// </summary>
        private void OnFirstActionClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.GetSession().IsProcessing)
            {
                return;
            }
            try
            {
                this.GetSession().lpa();
            }
            catch (System.Exception ex)
            {
                System.Windows.Window owner = System.Windows.Window.GetWindow(this);
                string caption = StringTable.pxg(1111070016);
                string message = cytaRia.ExceptionExtensions.UnwrapOne(ex).Message;
                DialogService.xxi(owner, caption, message);
            }
        }

        private void OnOpenProjectClick(object sender, System.Windows.RoutedEventArgs e)
        {
            cytaRia.DelegateHelper.RaiseEvent(this, this.ProjectOpenRequested);
        }

        private void OnProjectSettingsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            cytaRia.DelegateHelper.RaiseEvent(this, this.ProjectSettingsRequested);
        }

        /// <summary>
        /// The dialog is given the Clone of the stored options, not the stored object, and the
        /// project's options are replaced only when ShowDialog returns true; a false or null result
        /// leaves them as they were.
        /// </summary>
        private void OnJitterRemovalOptionsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            dje_qH5L7C8L6JDC8BNV9GH2E7TBPHXP76E3DK9MARXTF6TBL2MANT8BBU93LELJJVZ4CLQEP8PBRHYR6R_ejd dialog = new dje_qH5L7C8L6JDC8BNV9GH2E7TBPHXP76E3DK9MARXTF6TBL2MANT8BBU93LELJJVZ4CLQEP8PBRHYR6R_ejd();
            dialog.zlw(this.GetSession().Project.uce().JitterRemovalOptions.Clone());
            dialog.Owner = System.Windows.Window.GetWindow(this);
            bool? result = dialog.ShowDialog();
            if ((result ?? false) == true)
            {
                this.GetSession().Project.uce().JitterRemovalOptions = dialog.zlv().Clone();
            }
        }

        /// <summary>
        /// Runs when a binding pushes a new filter-pass value into the session: lpe always runs,
        /// lpu only when TrajectoryFilterPasses is above zero, so a value of 0 skips it.
        /// </summary>
        private void OnFilterPassesSourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            this.GetSession().lpe();
            if (this.GetSession().TrajectoryFilterPasses > 0)
            {
                this.GetSession().lpu();
            }
        }
    }
}
namespace App.Views
{
    public sealed partial class SceneLabelConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Returns null for anything that is not an AngleConverter; otherwise joins jbv(), a table
        /// string, the object's ToString and a second table string.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            AngleConverter angle = value as AngleConverter;
            if (angle == null)
            {
                return null;
            }
            return angle.jbv() + StringTable.pxg(1111051010) + angle.ToString() + StringTable.pxg(1111044664);
        }
    }
}
namespace App.Views
{
    public sealed partial class ScenePickerPanel : ContentBase, IHostedContent
    {
        /// <summary>
        /// Set before the auto-selection search starts, so the search runs at most once per panel
        /// even when it finds nothing.
        /// </summary>
        private bool autoSelectDone;
        /// <summary>
        /// The page built on the first request for the next page; later requests return this same
        /// instance.
        /// </summary>
        private IHostedContent nextPage;
        /// <summary>
        /// Handlers added and removed through the IHostedContent subscribe methods, raised when the
        /// model reports a change to one named property.
        /// </summary>
        private System.EventHandler contentChanged;
        private ActorEditorModel sceneModel;

        public ScenePickerPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Binds the panel to the model and forwards that property's change notification to
        /// contentChanged subscribers.
        /// </summary>
        internal ScenePickerPanel(ActorEditorModel model) :
                this()
        {
            this.SetSceneModel(model);
            this.DataContext = model;
            this.GetSceneModel().PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler((sender, e) =>
            {
                if (e.PropertyName == StringTable.pxg(1110998704))
                {
                    // Copying the delegate to a local before the null check keeps a handler
                    // removed between the check and the call from causing a null invocation.
                    System.EventHandler handler = this.contentChanged;
                    if (handler != null)
                    {
                        handler(this, System.EventArgs.Empty);
                    }
                }
            });
        }

        internal ActorEditorModel GetSceneModel()
        {
            return this.sceneModel;
        }

        private void SetSceneModel(ActorEditorModel model)
        {
            this.sceneModel = model;
        }

        string IHostedContent.__n015354fe97a18c83360a298f()
        {
            return StringTable.pxg(1110968375);
        }

        bool IHostedContent.__n97cc54bf7b46dbf5db2e9f65()
        {
            return false;
        }

        void IHostedContent.__n9ab7ed1f5b14561b502bacc2(System.EventHandler handler)
        {
        }

        void IHostedContent.__nc6c49f9c547b4bce343ad5c4(System.EventHandler handler)
        {
        }

        /// <summary>
        /// Runs only while no scene is chosen. The search order is the first MRU entry if it
        /// matches vzd, then MRU entries matching vzc or vze in list order, then files in the
        /// directory of meb with the ugz, vzd and uha extensions. The first file TrySelectScene
        /// accepts wins, and failures show no dialogs.
        /// </summary>
        void IHostedContent.__nbe09f361c25be0913bff77eb()
        {
            if (this.autoSelectDone || !string.IsNullOrEmpty(this.GetSceneModel().ScenePath))
            {
                return;
            }
            this.autoSelectDone = true;
            string[] recentFiles = this.GetSceneModel().ProjectMruList.fdd().ToArray();
            if (recentFiles.Length == 0)
            {
                return;
            }
            string latest = recentFiles[0];
            if (FileKindMatcher.vzd.IsMatchingExtension(latest))
            {
                if (this.TrySelectScene(latest, false))
                {
                    return;
                }
            }
            string[] candidates = recentFiles.Where(file => FileKindMatcher.vzc.IsMatchingExtension(file) || FileKindMatcher.vze.IsMatchingExtension(file)).ToArray();
            for (int i = 0; i < candidates.Length; i++)
            {
                if (this.TrySelectScene(candidates[i], false))
                {
                    return;
                }
            }
            // GetDirectoryName returns null for a root or null path, and GetFiles then throws; the
            // catch ends the search silently for that case and for a missing or unreadable
            // directory.
            string directory = System.IO.Path.GetDirectoryName(this.GetSceneModel().meb);
            string[] files;
            try
            {
                // Results are grouped by extension in the order ugz, vzd, uha, not sorted by date.
                files = System.IO.Directory.GetFiles(directory, StringTable.pxg(1111032744) + DialogFileTypes.ugz.Extension).Concat(System.IO.Directory.GetFiles(directory, StringTable.pxg(1111032744) + FileKindMatcher.vzd.Extension)).Concat(System.IO.Directory.GetFiles(directory, StringTable.pxg(1111032744) + DialogFileTypes.uha.Extension)).ToArray();
            }
            catch
            {
                return;
            }
            for (int i = 0; i < files.Length; i++)
            {
                if (this.TrySelectScene(files[i], false))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// On the first call, if ScenePath matches vzc, mev is called with it, and the page is
        /// ActorAppearancePage when multi-person tracking is unavailable, otherwise
        /// MultiTrackingSession. Later calls return the cached page even if ScenePath has changed
        /// since.
        /// </summary>
        IHostedContent IHostedContent.__ne4d4508e6812d7a2d632d141()
        {
            if (this.nextPage == null)
            {
                if (FileKindMatcher.vzc.IsMatchingExtension(this.GetSceneModel().ScenePath))
                {
                    this.GetSceneModel().mev(this.GetSceneModel().ScenePath);
                }
                IHostedContent page;
                if (!this.GetSceneModel().IsMultiPersonTrackingAvailable)
                {
                    page = new ActorAppearancePage(this.GetSceneModel());
                }
                else
                {
                    page = new MultiTrackingSession(this.GetSceneModel());
                }
                this.nextPage = page;
            }
            return this.nextPage;
        }

        /// <summary>
        /// True once ScenePath is non-empty; TrySelectScene sets it only after validation passes.
        /// </summary>
        bool IHostedContent.__n2b81e47eba8416533a741b20()
        {
            return !string.IsNullOrEmpty(this.GetSceneModel().ScenePath);
        }

        void IHostedContent.__n3c12ee12bd11846a5b658019(System.EventHandler handler)
        {
            this.contentChanged += handler;
        }

        void IHostedContent.__n4bdb2824e88b2317527df9c3(System.EventHandler handler)
        {
            this.contentChanged -= handler;
        }

        void IHostedContent.__n48fe55c6d2832e839afaff60()
        {
        }

        /// <summary>
        /// Result and path are read inside the using block, before the dialog is disposed. A cancel
        /// (false or null) does nothing; a chosen file is validated with errors shown.
        /// </summary>
        private void OnBrowseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            bool? result;
            string path;
            using (FileSelectionDialog dialog = FileSelectionDialog.dqm<cytaRia.FileType>(DialogFileTypes.uhc, StringTable.pxg(1110998656)))
            {
                result = dialog.dqt(System.Windows.Window.GetWindow(this));
                path = dialog.dqn();
            }
            if (result == true)
            {
                this.TrySelectScene(path, true);
            }
        }

        /// <summary>
        /// Stores path in ScenePath only if validation throws nothing. uhb files are parsed as XML,
        /// deserialized to cameras and checked by mec; uhc files have their project header read and
        /// its VideoLayout checked against mec. Any other extension throws, so it is rejected like
        /// a failed check. Any failure returns false, with a dialog only when showErrors is true.
        /// </summary>
        private bool TrySelectScene(string path, bool showErrors)
        {
            try
            {
                if (((cytaRia.FileTypesGroupOfT<cytaRia.FileType>)DialogFileTypes.uhb).IsMatchExtension(path))
                {
                    System.Xml.XPath.XPathDocument document;
                    // DTDs are ignored and no resolver is set, so DTD references and external
                    // entities in the camera file are not fetched.
                    System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null };
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(path, settings))
                    {
                        document = new System.Xml.XPath.XPathDocument(reader);
                    }
                    System.Collections.Generic.List<evveTix.Optics.Camera> cameras = evveTix.Optics.Camera.Deserialize(document);
                    this.GetSceneModel().mec.CheckCompatibleWith(cameras);
                }
                else
                {
                    if (((cytaRia.FileTypesGroupOfT<cytaRia.FileType>)DialogFileTypes.uhc).IsMatchExtension(path))
                    {
                        // FileShare.Read lets other readers keep the file open; the stream is
                        // closed before ScenePath changes.
                        using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            ProjectHeaderReader reader = new ProjectHeaderReader(stream);
                            evveTix.MotionCapture.Persistence.ProjectHeader header = reader.onk();
                            header.VideoLayout.CheckCompatibleWith(this.GetSceneModel().mec);
                        }
                    }
                    else
                    {
                        throw new System.InvalidOperationException(StringTable.pxg(1110998643));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (showErrors)
                {
                    DialogService.xxi(System.Windows.Window.GetWindow(this), StringTable.pxg(1110998617), string.Format(StringTable.pxg(1110998570), cytaRia.ExceptionExtensions.UnwrapOne(ex).Message));
                }
                return false;
            }
            this.GetSceneModel().ScenePath = path;
            return true;
        }
    }
}
namespace App.Views
{
    public sealed partial class ActionRunnerView : System.Windows.Controls.UserControl
    {
        public ActionRunnerView()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Beeps and does nothing when the DataContext is null or not an ActionContext; otherwise
        /// calls guc.
        /// </summary>
        private void OnRunClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ActionContext context = this.DataContext as ActionContext;
            if (context == null)
            {
                System.Console.Beep();
                return;
            }
            context.guc();
        }
    }
}
