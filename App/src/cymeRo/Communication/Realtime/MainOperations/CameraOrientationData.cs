/*
 * Serializable copy of a camera pose (position, view direction and up vector) that converts to and
 * from TransformTriple field by field. This lets the pose pass through the data contract without
 * serializing TransformTriple itself.
 */
using System.Runtime.Serialization;
using zalleLixMath;


namespace cymeRo.Communication.Realtime.MainOperations
{
  [DataContract]
  internal struct CameraOrientationData
  {
    [DataMember]
    public Vector3d Position;
    [DataMember]
    public Vector3d Direction;
    [DataMember]
    public Vector3d Up;

    public static CameraOrientationData FromCameraOrientation(TransformTriple co)
    {
      return new CameraOrientationData
      {
        Position = co.Position,
        Direction = co.Direction,
        Up = co.Up,
      };
    }

    public TransformTriple ToCameraOrientation()
    {
      return new TransformTriple
      {
        Position = this.Position,
        Direction = this.Direction,
        Up = this.Up,
      };
    }
  }
}
