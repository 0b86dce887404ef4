public interface IOrientation
{
    /// <summary>
    /// The out parameter writes the angles straight into the caller's variable instead of returning
    /// a copy.
    /// </summary>
    void GetAngles(out evveTix.EulerAngles.Angles angles);
    float RX { get; set; }
    float RY { get; set; }
    float RZ { get; set; }
    float RXDegrees { get; set; }
    float RYDegrees { get; set; }
    float RZDegrees { get; set; }
    void Alternate();
    void CorrectToTheNearest(float rx, float ry, float rz);
    void CorrectToTheNearest(IOrientation other);
    SharpDX.Quaternion ToQuaternion();
    /// <summary>
    /// Out form of ToQuaternion: it writes into caller storage instead of returning the quaternion.
    /// </summary>
    void ToQuaternion(out SharpDX.Quaternion quaternion);
}
