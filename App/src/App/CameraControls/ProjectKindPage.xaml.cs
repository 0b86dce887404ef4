/*
 * A wizard page where the user picks between action and calibration project kinds on a shared
 * CameraState; clicking either area writes ProjectSubKind to the view model. The page listens to
 * the view model's PropertyChanged and raises its own Changed event for one property name, so
 * subscribers added through AddChangedHandler can react. IsLastPage decides from the sub kind and
 * the video layout whether the sequence ends here. GetNextPage runs an embedded script with the
 * page as argument before returning _nextPage.
 */
namespace App.CameraControls
{
    using System;
    using System.Windows.Input;
    using cytaRia;
    using evveTix.MotionCapture;

    public sealed partial class ProjectKindPage : ComponentBase, IScenePage
    {
        private CameraState _viewModel;
        private IScenePage _nextPage;

        private event EventHandler Changed;

        public ProjectKindPage()
        {
            InitializeComponent();
        }

        internal ProjectKindPage(CameraState viewModel)
            : this()
        {
            SetViewModel(viewModel);

            // DataContext is set so XAML bindings resolve against the same view model the click
            // handlers write to.
            this.DataContext = viewModel;

            GetViewModel().PropertyChanged += _viewModel_PropertyChanged;
        }

        private void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringTable.Get(563286636))
            {
                DelegateHelper.RaiseEvent(this, Changed);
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
            StringTable.Get(563286667);

        bool IScenePage.IsLastPage()
        {
            // With a depth-capable layout only the sub kind matters: Calibration ends the wizard
            // here, Action does not.
            if (GetViewModel().VideoLayout.HasDepth)
            {
                return GetViewModel().ProjectSubKind == ProjectSubKind.Calibration;
            }

            // Without depth, Calibration is last only when the camera combination includes the
            // Webcam flag and excludes PsEye; for example Webcam alone ends here, Webcam plus
            // PsEye does not.
            return GetViewModel().ProjectSubKind == ProjectSubKind.Calibration &&
                (GetViewModel().VideoLayout.CameraModelsCombination & CameraModels.Webcam) == CameraModels.Webcam &&
                (GetViewModel().VideoLayout.CameraModelsCombination & CameraModels.PsEye) != CameraModels.PsEye;
        }

        void IScenePage.OnActivated()
        {
        }

        IScenePage IScenePage.GetNextPage()
        {
            // The script run comes first so that _nextPage is read only after it; no member of
            // this class assigns the field itself.
            CreateNextPage();

            return _nextPage;
        }

        bool IScenePage.IsComplete()
            =>
            true;

        void IScenePage.AddCompletionChangedHandler(EventHandler handler)
        {
        }

        void IScenePage.RemoveCompletionChangedHandler(EventHandler handler)
        {
        }

        public void AddChangedHandler(EventHandler handler)
        {
            Changed += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            Changed -= handler;
        }

        void IScenePage.OnDeactivated()
        {
        }

        #endregion

        private void OnActionKindMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GetViewModel().ProjectSubKind = ProjectSubKind.Action;
        }

        private void OnCalibrationKindMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GetViewModel().ProjectSubKind = ProjectSubKind.Calibration;
        }

        private void CreateNextPage()
        {
            EmbeddedResources.GetScriptRunner().Run(EmbeddedResources.GetScriptStream(), "F<Eh67n,p8", new object[] { this });
        }
    }
}
