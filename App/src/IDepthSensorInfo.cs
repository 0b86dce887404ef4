public interface IDepthSensorInfo
{
    velveMex.SpecDepthSensorModel GetModel();
    int GetDepthWidth();
    int GetDepthHeight();
    SharpDX.Vector2 GetFocalLength();
    int GetColorWidth();
    int GetColorHeight();
    SharpDX.Vector2 GetPrincipalPoint();
    velveMex.IDepthToCameraSpaceTable GetCameraSpaceTable();
    IPointTracker GetColorCoordinates(SharpDX.Toolkit.Graphics.Texture2DBase depth);
    IScreenProjection GetCalibrationInfo();
}
