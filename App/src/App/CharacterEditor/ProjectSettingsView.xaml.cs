/*
 * Shows a motion capture project's settings, with the view bound to the project, and lets clicks
 * on the skeleton pictures switch the project between action and calibration kinds. It raises
 * ProjectChanged whenever the project reports a change to IsConvertable. As an
 * IViewModelWithTargetCondition it supplies a title and the depth option rule and always allows
 * closing, while refresh, validation and the listener methods do nothing.
 */
namespace App.CharacterEditor
{
  using System;
  using System.IO;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media;
  
  using iPiCommon;
  using cytaRia;
  using evveTix.MotionCapture;
  
  /// <summary>
  /// Interaction logic for ProjectSettingsView.xaml.
  /// </summary>
  public sealed partial class ProjectSettingsView : IViewModelWithTargetCondition
  {
    private readonly MocapProject mProject;
    private IViewModelWithTargetCondition mParentModel;

    /// <summary>
    /// Leaves the project unset, so members that call GetProject need the constructor that takes a
    /// project.
    /// </summary>
    public ProjectSettingsView()
    {
      InitializeComponent();
    }

    internal ProjectSettingsView(MocapProject project) : this()
    {
      mProject = project;
      DataContext = project;
      project.PropertyChanged += (sender, e) =>
      {
        if (e.PropertyName == nameof(MocapProject.IsConvertable))
        {
          DelegateHelper.RaiseEvent(this, ProjectChanged);
        }
      };
    }

    internal MocapProject GetProject()
    {
      return mProject;
    }

    public event EventHandler ProjectChanged;

    #region IViewModelWithTargetCondition

    string IViewModelWithTargetCondition.GetTitle()
    {
      return StringLookup.Get(-271335292);
    }

    bool IViewModelWithTargetCondition.ShouldShowDepthOptions()
    {
      // With depth cameras, the options show only for calibration. Without depth, only a
      // calibration project that has infrared but no color models shows them. For example, no
      // depth, calibration and Infrared|Color gives false.
      if (GetProject().CameraConfiguration.HasDepth && GetProject().ProjectSubKind == ProjectSubKind.Calibration)
        return true;

      if (GetProject().CameraConfiguration.HasDepth)
        return false;

      if (GetProject().ProjectSubKind == ProjectSubKind.Calibration
          && (GetProject().CameraConfiguration.CameraModelsCombination & CameraModelKind.Infrared) == CameraModelKind.Infrared)
        return (GetProject().CameraConfiguration.CameraModelsCombination & CameraModelKind.Color) != CameraModelKind.Color;

      return false;
    }

    void IViewModelWithTargetCondition.Refresh()
    {
    }

    IViewModelWithTargetCondition IViewModelWithTargetCondition.GetParentModel()
    {
      LoadParentModel();
      return mParentModel;
    }

    bool IViewModelWithTargetCondition.CanClose()
    {
      return true;
    }

    void IViewModelWithTargetCondition.AttachListener(EventHandler handler)
    {
    }

    void IViewModelWithTargetCondition.DetachListener(EventHandler handler)
    {
    }

    void IViewModelWithTargetCondition.Validate()
    {
    }

    #endregion // IViewModelWithTargetCondition

    #region Event Handlers

    private void ActionSkeletonClickedEventHandler(object sender, MouseButtonEventArgs args)
    {
      GetProject().ProjectSubKind = ProjectSubKind.Action;
    }

    private void CalibrationSkeletonClickedEventHandler(object sender, MouseButtonEventArgs args)
    {
      GetProject().ProjectSubKind = ProjectSubKind.Calibration;
    }

    #endregion // Event Handlers

    private void LoadParentModel()
    {
      // Runs the host dispatcher on the host stream with this view as the only argument, before
      // the parent model field is returned.
      var args = new object[1];
      args[0] = this;
      StreamDispatcher dispatcher = HostServices.GetDispatcher();
      Stream stream = HostServices.GetStream();
      dispatcher.Run(stream, "/0=BPp@n4P", args);
    }
  }
}
