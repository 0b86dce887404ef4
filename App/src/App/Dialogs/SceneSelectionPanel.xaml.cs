/*
 * Lets the user choose an XML scene file for a recording and reports through IScenePathProvider
 * whether a usable scene has been chosen. A button opens a file dialog, the chosen file is parsed
 * and its cameras deserialized. Only when their count matches the recording's camera count does
 * ScenePath change on the view model. That change raises TriggerValidateState, after which IsValid
 * is true for any non-empty path. The step cannot be skipped, its commit does nothing, and it
 * passes the same view model to the next view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Xml;
using System.Xml.XPath;
using evveTix.Optics;

namespace App.Dialogs
{
    public sealed partial class SceneSelectionPanel : SceneViewBase, IScenePathProvider, IComponentConnector
	{
        EventHandler _triggerSceneChanged;
        bool _contentLoaded;
        ScenePanelModel _viewModel;

        /// <summary>
        /// Chains to the parameterless constructor first, then attaches the view model and listens
        /// for ScenePath changes.
        /// </summary>
        internal SceneSelectionPanel(ScenePanelModel viewModel) : this()
		{
            SetViewModel(viewModel);
            DataContext = viewModel;
            GetViewModel().PropertyChanged += (sender, args) =>
            {
                // Other property changes are ignored. The sender passed on is this panel, not the
                // view model.
                if (args.PropertyName == "ScenePath")
                {
                    var handler = _triggerSceneChanged;
                    if (handler != null) handler(this, EventArgs.Empty);
                }
            };
		}

        internal ScenePanelModel GetViewModel()
        {
            return _viewModel;
        }

        void SetViewModel(ScenePanelModel viewModel)
        {
            _viewModel = viewModel;
        }

        bool IScenePathProvider.CanSkip()
        {
            return false;
        }

        void IScenePathProvider.Commit()
        {
        }

        IScenePathProvider IScenePathProvider.CreateView()
        {
            return new CameraSceneCrossTakeView(GetViewModel());
        }

        bool IScenePathProvider.IsValid()
        {
            return !string.IsNullOrEmpty(GetViewModel().ScenePath);
        }

        event EventHandler IScenePathProvider.TriggerValidateState
        {
            add { _triggerSceneChanged += value; }
            remove { _triggerSceneChanged -= value; }
        }

        void Button_Click(Object sender, System.Windows.RoutedEventArgs args)
        {
            var dialog = new SceneFileDialog();
            dialog.SetFilter("XML (*.xml)|*.xml");
            dialog.SetDefaultExt("xml");
            dialog.SetTitle(StringTable.Get(-1649348581));
            bool? result;
            using (dialog)
            {
                result = dialog.ShowDialog(System.Windows.Window.GetWindow(this));
            }
            // A result of true excludes both cancel (false) and null.
            if (result == true)
            {
                LoadScene(dialog.FileName);
            }
        }

        void LoadScene(String path)
        {
            // Any failure, such as a missing file, malformed XML, failed deserialization or a
            // count mismatch, is shown in a message box instead of propagating, and ScenePath
            // keeps its previous value.
            try
            {
                XPathDocument doc;
                // Prohibiting DTDs and clearing the resolver stops the reader from expanding DTD
                // entities or fetching external resources.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(path, settings))
                {
                    doc = new XPathDocument(reader);
                }
                List<Camera> cameras = Camera.Deserialize(doc);
                // For example, a file with 3 cameras against a recording of 4 throws, and its
                // message is what the user sees.
                if (cameras.Count != GetViewModel().Context.CamerasCount)
                    throw new Exception("The camera count does not match with current recording.");

                // Set last, so the change event and validity only ever reflect a file that passed
                // every check.
                GetViewModel().ScenePath = path;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(System.Windows.Window.GetWindow(this), e.Message, "Error");
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ixmeDex;component/view/crosscameratakedialog.xaml", System.UriKind.Relative);

            #line 1 "..\..\View\CrossCameraTakeDialog.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

            #line default
            #line hidden
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Id 1 is the file button. Any other id marks the content as loaded.
            if (connectionId == 1)
            {
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
                return;
            }
            this._contentLoaded = true;
        }
    }
}
