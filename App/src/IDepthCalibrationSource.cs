internal interface IDepthCalibrationSource : IVideoConfig
{
    velveMex.IDepthToColorApproximation GetDepthToColor();
    velveMex.IDepthToCameraSpaceTable GetCameraSpaceTable();
}
