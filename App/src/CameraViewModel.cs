using System;
using cytaRia;
using zensaNix;
using evveTix.Optics;

public sealed class CameraViewModel : ViewModelBase
{

    #region Constructors

    public CameraViewModel( Camera model )
    {

        _ = model ?? throw new ArgumentNullException( ResourceStrings4.GetString( -194639605 ) );

        camera = model;

    } // CameraViewModel ()

    #endregion

    #region Observables

    public Camera Camera => camera;

    public MultiCameraSystemCalibrationStatistics Stats => Camera.Stats;

    public float HeightOverGround
    {

        get => heightOverGround;
        set => SetPropertyValue( value, ref heightOverGround, ResourceStrings4.GetString( -194639610 ) );

    } // HeightOverGround


    public float DistanceToSelectedCamera
    {

        get => distanceToSelectedCamera;
        set => SetPropertyValue( value, ref distanceToSelectedCamera, ResourceStrings4.GetString( -194639571 ) );

    } // DistanceToSelectedCamera


    public bool IsDistanceToSelectedCameraEditable
    {

        get => isDistanceToSelectedCameraEditable;
        private set => SetPropertyValue( value, ref isDistanceToSelectedCameraEditable, ResourceStrings4.GetString( -194639540 ) );

    } // IsDistanceToSelectedCameraEditable

    #endregion

    #region Business Logic

    public void UpdateSelection( Camera selectedCamera )
    {

        // The height is refreshed on every selection change, not only when the model changes.
        HeightOverGround = Camera.HeightOverGround;

        // With no selection, or with this camera itself selected, the distance is shown as zero
        // and cannot be edited.
        if( selectedCamera is null || selectedCamera == Camera )
        {
            DistanceToSelectedCamera = 0;
            IsDistanceToSelectedCameraEditable = false;
        }
        else
        {
            // The distance is the Euclidean length between the two camera positions, for example
            // (0,0,0) and (3,4,0) give 5.
            DistanceToSelectedCamera = SharpDX.Vector3.Distance( selectedCamera.Position, Camera.Position );
            IsDistanceToSelectedCameraEditable = true;
        }

        // A further change notification is raised after the individual property setters have run.
        OnPropertyChanged( ResourceStrings4.GetString( -194639515 ) );

    } // UpdateSelection

    #endregion

    #region Underlying Model

    private readonly Camera camera;

    #endregion

    float heightOverGround = default;

    float distanceToSelectedCamera = default;

    bool isDistanceToSelectedCameraEditable = true;
}
