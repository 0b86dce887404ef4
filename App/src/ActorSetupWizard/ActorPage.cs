using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using cytaRia;
using evveTix.CharacterAnimation;

namespace ActorSetupWizard {
    public sealed class ActorPage : WizardPageBase, IWizardPage, IComponentConnector {
        private PanelViewModel _model;

        private int _actorIndex;
        private bool _contentLoaded;

        public ActorPage() {
            InitializeComponent();
        }

        internal ActorPage(PanelViewModel model)
            : this() {
            _model = model;
            DataContext = model;
        }

        internal PanelViewModel GetActorModel() {
            return _model;
        }

        private void SetModel(PanelViewModel model) {
            _model = model;
        }

        string IWizardPage.GetTitle() {
            var title = ResourceStrings4.GetString(-1721323882);
            if (GetActorModel().ActorCount != ActorCountLevel.One) {
                title += ResourceStrings4.GetString(-1721323859) + (_actorIndex + 1) + ResourceStrings4.GetString(-1721273381);
            }

            return title;
        }

        bool IWizardPage.CanFinish() {
            return IsLastActor();
        }

        void IWizardPage.AddCanFinishChangedHandler(EventHandler handler) {}

        void IWizardPage.RemoveCanFinishChangedHandler(EventHandler handler) {}

        void IWizardPage.Activate() {
            GetActorModel().SelectedActorIndex = _actorIndex;

            if (!GetActorModel().IsCustomActorAppearance) {
                // Find actor appearance files next to the character file
                var directoryName = Path.GetDirectoryName(GetActorModel().CharacterFilePath);

                string[] array;
                try {
                    array = Enumerable.ToArray(Enumerable.Concat(Directory.GetFiles(directoryName, ResourceStrings4.GetString(-1721270740) + FileDialogs.ActorApp.Extension), Directory.GetFiles(directoryName, ResourceStrings4.GetString(-1721270740) + FileDialogs.ActorAppGroup.Extension)));
                } catch {
                    return;
                }

                if (array.Length > _actorIndex) {
                    LoadActorAppearance(array[_actorIndex], false);
                }
            }
        }

        IWizardPage IWizardPage.GetNextPage() {
            if (IsLastActor()) {
                return null;
            }

            _actorIndex++;
            return this;
        }

        bool IWizardPage.CanGoBack() {
            return true;
        }

        void IWizardPage.AddCanGoBackChangedHandler(EventHandler handler) {}

        void IWizardPage.RemoveCanGoBackChangedHandler(EventHandler handler) {}

        void IWizardPage.GoBack() {
            if (_actorIndex > 0) {
                _actorIndex--;
            }
        }

        private void OnDecreaseHeightClick(object sender, RoutedEventArgs e) {
            GetActorModel().ActorHeight -= 0.01f;
        }

        private void OnLoadAppearanceClick(object sender, RoutedEventArgs e) {
            bool? result;
            string fileName;

            using (var dialog = FileImportDialog.Create<FileType>(FileDialogs.ActorAppFiles, ResourceStrings4.GetString(-1721323843))) {
                result = dialog.ShowDialog(Window.GetWindow(this));
                fileName = dialog.GetFileName();
            }

            if (result == true) {
                LoadActorAppearance(fileName, true);
            }
        }

        private void LoadActorAppearance(string fileName, bool showWarning) {
            ActorAppearance actorAppearance;

            try {
                using (FileStream fileStream = File.OpenRead(fileName)) {
                    actorAppearance = ActorAppearance.CreateFromStream(fileStream);
                    fileStream.Close();
                }
            } catch (Exception) {
                if (showWarning) {
                    Dialogs.ShowWarning(
                        Window.GetWindow(this), ResourceStrings4.GetString(-1721323928), ResourceStrings4.GetString(-1721323911)
                    );
                }

                return;
            }

            GetActorModel().ApplyActorAppearance(actorAppearance);
        }

        private bool IsLastActor() {
            return _actorIndex == (int) GetActorModel().ActorCount - 1;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;

            Uri resourceLocater = new Uri(ResourceStrings4.GetString(-1721324006), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    ((Button) target).Click += OnLoadAppearanceClick;
                    break;
                case 2:
                    ((RepeatButton) target).Click += OnDecreaseHeightClick;
                    break;
                case 3:
                    ((RepeatButton) target).Click += new RoutedEventHandler((sender, e) => {
                        GetActorModel().ActorHeight += 0.01f;
                    });
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
