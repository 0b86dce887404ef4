/*
 * Reads motion-capture project streams and maps numbered tracks in per-frame records to read and
 * write callbacks. ReadProject peeks at the first four bytes, rewinds, and picks a reader from
 * that value. After loading, it may set marker validity flags and complete the calibration result
 * on the project. Three descriptor tables pair each pose, calibration or prop track code with its
 * callbacks and with a test for whether a frame holds that track, and the Find methods look a
 * descriptor up by integer code. Calibration callbacks take a markers-per-frame count that selects
 * a compact layout when it is 1 and a full array layout otherwise.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using zalleLixSkeletonModels.Kinect2;
using SharpDX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

internal static partial class MotionCaptureSerializer
{
  /// <summary>
  /// Public UTF-8 encoding instance that emits no byte order mark when used to build writers.
  /// </summary>
  public static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

  /// <summary>
  /// Pose track table searched by FindMocapTrack. The first three entries each move one of a
  /// PoseStore's key poses through writePose and readPose. PredictedPose3D has callbacks that do
  /// nothing and a HasValueTest that is always false, so reading that code consumes no bytes and
  /// leaves the store unchanged.
  /// </summary>
  private static readonly MotionCaptureSerializer.MocapTrackDescriptor[] mocapTrackMapping = new MotionCaptureSerializer.MocapTrackDescriptor[4]
  {
    new MotionCaptureSerializer.MocapTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.MocapTrackCode.Pose3D,
      WriteCallback =  (p1, p2) => MotionCaptureSerializer.writePose(p1, p2.KeyPose1),
      ReadCallback =  (p1, p2) => p2.KeyPose1 = MotionCaptureSerializer.readPose(p1),
      HasValueTest =  p => p.KeyPose1 !=  null
    },
    new MotionCaptureSerializer.MocapTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.MocapTrackCode.CoarsePose3D,
      WriteCallback =  (p1, p2) => MotionCaptureSerializer.writePose(p1, p2.KeyPose2),
      ReadCallback =  (p1, p2) => p2.KeyPose2 = MotionCaptureSerializer.readPose(p1),
      HasValueTest =  p => p.KeyPose2 !=  null
    },
    new MotionCaptureSerializer.MocapTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.MocapTrackCode.JitterRemovedPose3D,
      WriteCallback =  (p1, p2) => MotionCaptureSerializer.writePose(p1, p2.KeyPose3),
      ReadCallback =  (p1, p2) => p2.KeyPose3 = MotionCaptureSerializer.readPose(p1),
      HasValueTest =  p => p.KeyPose3 !=  null
    },
    new MotionCaptureSerializer.MocapTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.MocapTrackCode.PredictedPose3D,
      WriteCallback =  (p1, p2) => { },
      ReadCallback =  (p1, p2) => { },
      HasValueTest =  p => false
    }
  };

  /// <summary>
  /// Calibration track table searched by FindCalibrationTrack. The int passed to each callback is
  /// the markers-per-frame count. Each read callback must consume exactly the bytes its write
  /// callback produces for the same count, or every later track in the record is read misaligned.
  /// </summary>
  private static readonly MotionCaptureSerializer.CalibrationTrackDescriptor[] calibrationTrackMapping = new MotionCaptureSerializer.CalibrationTrackDescriptor[10]
  {
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.MarkerPositions2D,
      WriteCallback =   (p1, p2, p3) =>
      {
        // With one marker per frame, only the column form of the 2D marker array is written;
        // otherwise the whole 2D array is written. ReadMarkerPositions2D makes the same choice.
        if (p3 == 1)
        {
                BinaryIoExtensions.WriteColumnByRef<SharpDX.Vector2>(p1, p2.MarkerPositions2D, new BinaryIoExtensions.RefWriteAction<SharpDX.Vector2>(BinaryIoExtensions.WriteVector2Ref));
                return;
        }
        else
        {
                BinaryIoExtensions.WriteArray2DByRef<SharpDX.Vector2>(p1, p2.MarkerPositions2D, new BinaryIoExtensions.RefWriteAction<SharpDX.Vector2>(BinaryIoExtensions.WriteVector2Ref));
      }
      },
      ReadCallback =  ReadMarkerPositions2D,
      HasValueTest =  p => p.MarkerPositions2D != null
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.MarkerPosition3D,
      WriteCallback =  (p1, p2, p3) =>
      {
        // In the single-marker case, only element 0 is written, with no length prefix, so
        // ReadMarkerPosition3D reads into an existing element instead of allocating. The
        // HasValueTest only reports this track when at least one position is nonzero.
        if (p3 == 1)
                BinaryIoExtensions.WriteVector3Ref(p1, ref p2.MarkerPosition3D[0]);
        else
                BinaryIoExtensions.WriteArray<SharpDX.Vector3>(p1, p2.MarkerPosition3D,  (p1a, p2a) => BinaryIoExtensions.WriteVector3(p1, p2a));
      },
      ReadCallback =  ReadMarkerPosition3D,
      HasValueTest =  p => p.MarkerPosition3D != null &&  p.MarkerPosition3D.Any<SharpDX.Vector3>( p1 => p1 != SharpDX.Vector3.Zero)
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.MarkerPosition3DValid,
      WriteCallback =  (p1, p2, p3) =>
      {
        // One marker means one bare bool; otherwise a length-prefixed array, matching ReadFlags.
        if (p3 == 1)
                p1.Write(p2.MarkerPosition3DValid[0]);
        else
                BinaryIoExtensions.WriteArray<bool>(p1, p2.MarkerPosition3DValid,  (p1a, p2a) => p1.Write(p2a));
      },
      ReadCallback =  ReadMarkerPosition3DValidTrack,
      HasValueTest =  p => p.MarkerPosition3DValid != null
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.Inlier,
      WriteCallback =  (p1, p2, p3) =>
      {
        // Same layout as the validity flags above, read back through ReadInlierTrack and
        // ReadFlags.
        if (p3 == 1)
                p1.Write(p2.IsInlier[0]);
        else
                BinaryIoExtensions.WriteArray<bool>(p1, p2.IsInlier,  (p1a, p2a) => p1.Write(p2a));
      },
      ReadCallback =  ReadInlierTrack,
      HasValueTest =  p => p.IsInlier != null
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.IsGroundPlane,
      WriteCallback =  (p1, p2, p3) =>
      {
        // Same bare-bool or array layout, read back by ReadGroundPlaneTrack.
        if (p3 == 1)
                p1.Write(p2.IsGroundPlane[0]);
        else
                BinaryIoExtensions.WriteArray<bool>(p1, p2.IsGroundPlane,  (p1a, p2a) => p1.Write(p2a));
      },
      ReadCallback =  ReadGroundPlaneTrack,
      HasValueTest =  p => p.IsGroundPlane != null
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.Occlusion,
      WriteCallback =  (p1, p2, p3) =>
      {
        // The single-marker layout writes each flag with BinaryWriter.Write(bool). The
        // multi-marker layout writes each flag as an explicit byte, which ReadOcclusion turns back
        // into a bool with ReadByte() != 0. Both forms use one byte per flag.
        if (p3 == 1)
                BinaryIoExtensions.WriteColumn<bool>(p1, p2.Occlusion,  (p1a, p2a) => p1a.Write(p2a));
                            else
                BinaryIoExtensions.WriteArray2D<bool>(p1, p2.Occlusion,  (p1a, p2a) =>
                {
                  BinaryWriter binaryWriter = p1a;
                  // true becomes 1 and false becomes 0 before the cast to byte.
                  int num = p2a ? 1 : 0;
                  binaryWriter.Write((byte) num);
                });
      },
      ReadCallback =  ReadOcclusion,
      HasValueTest =  p => p.MarkerPositions2D != null
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.KinectMarkerPositions3D,
      WriteCallback =  (p1, p2, p3) =>
      {
        // The frame's CameraPositions3D is stored under the KinectMarkerPositions3D code, with the
        // same column or 2D-array choice as the 2D marker positions.
        if (p3 == 1)
                BinaryIoExtensions.WriteColumnByRef<SharpDX.Vector3>(p1, p2.CameraPositions3D, new BinaryIoExtensions.RefWriteAction<SharpDX.Vector3>(BinaryIoExtensions.WriteVector3Ref));
        else
                BinaryIoExtensions.WriteArray2DByRef<SharpDX.Vector3>(p1, p2.CameraPositions3D, new BinaryIoExtensions.RefWriteAction<SharpDX.Vector3>(BinaryIoExtensions.WriteVector3Ref));
      },
      ReadCallback =  ReadKinectMarkerPositions3D,
      HasValueTest =  p => p.CameraPositions3D != null
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.KinectSkeletons,
      WriteCallback =  (p1, p2, p3) => BinaryIoExtensions.WriteArray<K2SkeletonFrame>(p1, p2.KinectSkeletons, new Action<BinaryWriter, K2SkeletonFrame>(BinaryIoExtensions.WriteKinect2Frame)),
      ReadCallback =  ReadKinectSkeletons,
      HasValueTest =  p => p.KinectSkeletons != null
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.KinectSkeletonBodyIds,
      WriteCallback =  (p1, p2, p3) => BinaryIoExtensions.WriteArray<int[]>(p1, p2.KinectSkeletonBodyIds,  (p1a, p2a) => BinaryIoExtensions.WriteArray<int>(p1a, p2a,  (p1b, p2b) => p1b.Write(p2b))),
      ReadCallback =  ReadKinectSkeletonBodyIds,
      HasValueTest =  p => p.KinectSkeletonBodyIds != null
    },
    new MotionCaptureSerializer.CalibrationTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.CalibrationTrackCode.KinectSkeletonCalibrationResult,
      WriteCallback =  (p1, p2, p3) => BinaryIoExtensions.WriteCalibrationResult(p1, p2.KinectSkeletonCalibrationResult),
      ReadCallback =  (p1, p2, p3) => p2.KinectSkeletonCalibrationResult = BinaryIoExtensions.ReadCalibrationResult(p1),
      HasValueTest =  p => p.KinectSkeletonCalibrationResult != null
    }
  };

  /// <summary>
  /// Prop track table searched by FindPropTrack. PropTrackDescriptor has no write callback, so
  /// these entries only decode the three prop poses through readPropPose.
  /// </summary>
  private static readonly MotionCaptureSerializer.PropTrackDescriptor[] propFrameMapping = new MotionCaptureSerializer.PropTrackDescriptor[3]
  {
    new MotionCaptureSerializer.PropTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.PropTrackCode.Pose,
      ReadCallback =  (p1, p2) => p2.Pose = MotionCaptureSerializer.readPropPose(p1),
      HasValueTest =  p => p.Pose != null
    },
    new MotionCaptureSerializer.PropTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.PropTrackCode.CoarsePose,
      ReadCallback =  (p1, p2) => p2.CoarsePose = MotionCaptureSerializer.readPropPose(p1),
      HasValueTest =  p => p.CoarsePose != null
    },
    new MotionCaptureSerializer.PropTrackDescriptor()
    {
      TrackCode = MotionCaptureSerializer.PropTrackCode.JitterRemovedPose,
      ReadCallback =  (p1, p2) => p2.JitterRemovedPose = MotionCaptureSerializer.readPropPose(p1),
      HasValueTest =  p => p.JitterRemovedPose != null
    }
  };

  /// <summary>
  /// Linear search over the pose table by numeric code; returns null when no entry has that code.
  /// </summary>
  internal static MotionCaptureSerializer.MocapTrackDescriptor FindMocapTrack(int code)
  {
    return mocapTrackMapping.FirstOrDefault<MotionCaptureSerializer.MocapTrackDescriptor>(p => (int)p.TrackCode == code);
  }

  /// <summary>
  /// Returns null for a code absent from the calibration table, for example 15.
  /// </summary>
  internal static MotionCaptureSerializer.CalibrationTrackDescriptor FindCalibrationTrack(int code)
  {
    return calibrationTrackMapping.FirstOrDefault<MotionCaptureSerializer.CalibrationTrackDescriptor>(p => (int)p.TrackCode == code);
  }

  /// <summary>
  /// Returns null for any code other than 31, 32 or 33.
  /// </summary>
  internal static MotionCaptureSerializer.PropTrackDescriptor FindPropTrack(int code)
  {
    return propFrameMapping.FirstOrDefault<MotionCaptureSerializer.PropTrackDescriptor>(p => (int)p.TrackCode == code);
  }

  /// <summary>
  /// Hands the header and both flags unchanged to a new ProjectHeaderWriter over the stream.
  /// </summary>
  public static void WriteProjectHeader(this Stream stream, ProjectHeader header, bool blockPlayback, bool isCheckpoint)
  {
    new ProjectHeaderWriter(stream).Serialize(header, blockPlayback, isCheckpoint);
  }

  public static MotionProject ReadProject(this Stream stream, bool runCompatibilityChecks)
  {
    // Peeks at the leading four bytes, then seeks back so the chosen reader starts at the
    // beginning of that value.
    byte[] numArray = new byte[4];
    stream.Read(numArray, 0, numArray.Length);
    stream.Seek(-numArray.Length, SeekOrigin.Current);
    int int32 = BitConverter.ToInt32(numArray, 0);
    // Splits the leading values into two ranges for the switches below. Two values lead to a
    // reader, two throw their own errors, and any other value reaches the generic error at the
    // end.
    if (int32 <= 845762665)
    {
      switch (int32)
      {
        case 828985449:
          throw new InvalidDataException(ResourceStrings4.GetString(-194615064));
        // This layout loads only when runCompatibilityChecks is true. After ReadTake, validity
        // flags are always upgraded and the calibration result is completed.
        case 845762665:
          if (!runCompatibilityChecks)
            throw new InvalidDataException(ResourceStrings4.GetString(-194614494));
          ProjectReaderV2 objectReader = new ProjectReaderV2(stream);
          MotionProject projectFormatVersion = objectReader.ReadTake();
          MotionCaptureSerializer.UpgradeMarkerValidity(projectFormatVersion);
          MotionCaptureSerializer.CompleteCalibrationResult(projectFormatVersion);
          return projectFormatVersion;
      }
    }
    else
    {
      switch (int32)
      {
        // ProjectReader reports a number through num2. Marker validity is upgraded only when that
        // number is below 9, while the calibration result is completed in every case.
        case 862539881:
          ProjectReader reader = new ProjectReader(stream);
          int num2;
          MotionProject header = reader.ReadRecord(out num2);
          if (num2 < 9)
            MotionCaptureSerializer.UpgradeMarkerValidity(header);
          MotionCaptureSerializer.CompleteCalibrationResult(header);
          return header;
        case 879317097:
          throw new InvalidDataException(ResourceStrings4.GetString(-194614460));
      }
    }
    // Reached by every leading value not handled above, including the cases in the first range
    // that fall out of its switch.
    throw new InvalidDataException(ResourceStrings4.GetString(-194614365));
  }

  /// <summary>
  /// For each calibration frame that has 2D markers and a nonzero first 3D marker, marks marker 0
  /// as valid. The flags array is allocated to MarkerPosition3D's length if missing, and other
  /// flags are left as they were. Example: three positions with the first at (1,2,3) and no flags
  /// yield {true,false,false}.
  /// </summary>
  private static void UpgradeMarkerValidity(MotionProject project)
  {
    if (project.GetCalibrationFrames() == null)
      return;
    foreach (CalibrationFrame calibrationFrame in project.GetCalibrationFrames())
    {
      if (calibrationFrame.MarkerPositions2D != null && calibrationFrame.MarkerPosition3D != null && !calibrationFrame.MarkerPosition3D[0].IsZero)
      {
        if (calibrationFrame.MarkerPosition3DValid == null)
          calibrationFrame.MarkerPosition3DValid = new bool[calibrationFrame.MarkerPosition3D.Length];
        calibrationFrame.MarkerPosition3DValid[0] = true;
      }
    }
  }

  /// <summary>
  /// Does nothing unless frames and a header exist and the header reports its calibration result as
  /// incomplete.
  /// </summary>
  private static void CompleteCalibrationResult(MotionProject project)
  {
    if (project.GetCalibrationFrames() == null || project.GetCalibrationHeader() == null || !project.GetCalibrationHeader().CalibrationResultIncomplete())
      return;
    // The getter receives a frame index and a marker index within that frame. It yields the stored
    // 3D position only when that marker's validity flag is set, and otherwise Vector3.Zero and
    // false. The range passed is 0 up to the frame count, for example (0, 120) for 120 frames.
    project.GetCalibrationHeader().CaptureCalibrationResultCompleteMarkers(new CalibrationHeader.MarkerPositionGetter((int index, int count, out Vector3 position) =>
    {
      CalibrationFrame local = project.GetCalibrationFrames()[index];
      // A frame with no validity array reports every marker as unavailable.
      if (local.MarkerPosition3DValid != null && local.MarkerPosition3DValid[count])
      {
        position = local.MarkerPosition3D[count];
        return true;
      }
      position = Vector3.Zero;
      return false;
    }), Tuple.Create<int, int>(0, project.GetCalibrationFrames().Length), project.GetMarkersPerFrame());
  }

  /// <summary>
  /// Mirror of the MarkerPositions2D write callback: column form for one marker, 2D array
  /// otherwise.
  /// </summary>
  private static void ReadMarkerPositions2D(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    frame.MarkerPositions2D = markersPerFrame == 1
      ? BinaryIoExtensions.ReadColumnByRef<SharpDX.Vector2>(reader, BinaryIoExtensions.ReadVector2Into)
      : BinaryIoExtensions.ReadArray2DByRef<SharpDX.Vector2>(reader, BinaryIoExtensions.ReadVector2Into);
  }

  /// <summary>
  /// With one marker, the value is read into element 0 of the frame's existing array, so
  /// MarkerPosition3D must already be allocated with at least one element. Otherwise a
  /// length-prefixed array is read and replaces it.
  /// </summary>
  private static void ReadMarkerPosition3D(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    if (markersPerFrame == 1)
      BinaryIoExtensions.ReadVector3Into(reader, ref frame.MarkerPosition3D[0]);
    else
      frame.MarkerPosition3D = BinaryIoExtensions.ReadArray<SharpDX.Vector3>(reader, BinaryIoExtensions.ReadVector3);
  }

  /// <summary>
  /// Shared by the validity, inlier and ground-plane tracks. With several markers it returns a
  /// newly read array. With one marker it overwrites flags[0] and returns the same array, so the
  /// caller's array must exist and be non-empty.
  /// </summary>
  private static bool[] ReadFlags(BinaryReader reader, bool[] flags, int markersPerFrame)
  {
    if (markersPerFrame != 1)
      return BinaryIoExtensions.ReadArray<bool>(reader, p => p.ReadBoolean());
    flags[0] = reader.ReadBoolean();
    return flags;
  }

  private static void ReadMarkerPosition3DValidTrack(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    frame.MarkerPosition3DValid = MotionCaptureSerializer.ReadFlags(reader, frame.MarkerPosition3DValid, markersPerFrame);
  }

  private static void ReadInlierTrack(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    frame.IsInlier = MotionCaptureSerializer.ReadFlags(reader, frame.IsInlier, markersPerFrame);
  }

  private static void ReadGroundPlaneTrack(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    frame.IsGroundPlane = MotionCaptureSerializer.ReadFlags(reader, frame.IsGroundPlane, markersPerFrame);
  }

  /// <summary>
  /// Mirror of the occlusion writer: bools in column form for one marker, bytes compared with zero
  /// in the 2D form.
  /// </summary>
  private static void ReadOcclusion(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    frame.Occlusion = markersPerFrame == 1
      ? BinaryIoExtensions.ReadColumn<bool>(reader, p => p.ReadBoolean())
      : BinaryIoExtensions.ReadArray2D<bool>(reader, p => p.ReadByte() != 0);
  }

  /// <summary>
  /// Fills CameraPositions3D, using the same layout switch as the writer for this code.
  /// </summary>
  private static void ReadKinectMarkerPositions3D(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    frame.CameraPositions3D = markersPerFrame == 1
      ? BinaryIoExtensions.ReadColumnByRef<SharpDX.Vector3>(reader, BinaryIoExtensions.ReadVector3Into)
      : BinaryIoExtensions.ReadArray2DByRef<SharpDX.Vector3>(reader, BinaryIoExtensions.ReadVector3Into);
  }

  /// <summary>
  /// The markers-per-frame argument is unused here; the parameter list only matches the
  /// ReadCallback shape.
  /// </summary>
  private static void ReadKinectSkeletons(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    frame.KinectSkeletons = BinaryIoExtensions.ReadArray<K2SkeletonFrame>(reader, BinaryIoExtensions.ReadKinect2Frame);
  }

  /// <summary>
  /// Reads an outer length-prefixed array whose elements are each length-prefixed int arrays, the
  /// reverse of the nested WriteArray in the write callback.
  /// </summary>
  private static void ReadKinectSkeletonBodyIds(BinaryReader reader, CalibrationFrame frame, int markersPerFrame)
  {
    frame.KinectSkeletonBodyIds = BinaryIoExtensions.ReadArray<int[]>(reader, p => BinaryIoExtensions.ReadArray<int>(p, q => q.ReadInt32()));
  }

  /// <summary>
  /// Layout is an Int32 rotation count, the translation, then one quaternion per rotation. A null
  /// pose writes only int.MinValue, which readPose treats as absent because it rejects any count of
  /// zero or less. Example: three rotations give the count 3, one Vector3 and three quaternions.
  /// </summary>
  private static void writePose(this BinaryWriter writer, Pose3D pose3D)
  {
    if (pose3D == null)
    {
                         writer.Write(int.MinValue);
    }
    else
    {
      Quaternion[] rotations = pose3D.Rotations;
      writer.Write(rotations.Length);
      BinaryIoExtensions.WriteVector3Ref(writer, ref pose3D.Translation);
      for (int index = 0; index < rotations.Length; ++index)
        BinaryIoExtensions.WriteQuaternionRef(writer, ref rotations[index]);
    }
  }

  /// <summary>
  /// A count of zero or less yields null with nothing more consumed. Otherwise the translation is
  /// read, then as many quaternions as the new pose's Rotations array holds.
  /// </summary>
  private static Pose3D readPose(this BinaryReader reader)
  {
    int count = reader.ReadInt32();
    if (count <= 0)
      return null;
    Pose3D pose3D = new Pose3D(count);
    BinaryIoExtensions.ReadVector3Into(reader, ref pose3D.Translation);
    Quaternion[] rotations = pose3D.Rotations;
    for (int index = 0; index < rotations.Length; ++index)
      BinaryIoExtensions.ReadQuaternionInto(reader, ref rotations[index]);
    return pose3D;
  }

  /// <summary>
  /// Here the leading bool marks absence: true returns null after one byte. false is followed by a
  /// translation and a single rotation quaternion.
  /// </summary>
  private static PropPose readPropPose(this BinaryReader reader)
  {
    if (reader.ReadBoolean())
      return null;
    PropPose propPose = new PropPose();
    BinaryIoExtensions.ReadVector3Into(reader, ref propPose.Translation);
    BinaryIoExtensions.ReadQuaternionInto(reader, ref propPose.Rotation);
    return propPose;
  }

  /// <summary>
  /// Ties a pose track code to its PoseStore callbacks and to the presence test for that track.
  /// </summary>
  internal sealed class MocapTrackDescriptor
  {
    public MotionCaptureSerializer.MocapTrackCode TrackCode;
    public Action<BinaryWriter, PoseStore> WriteCallback;
    public Action<BinaryReader, PoseStore> ReadCallback;
    public Func<PoseStore, bool> HasValueTest;
  }

  /// <summary>
  /// Read-only counterpart for prop frames: a code, a reader and a presence test.
  /// </summary>
  internal sealed class PropTrackDescriptor
  {
    public MotionCaptureSerializer.PropTrackCode TrackCode;
    public Action<BinaryReader, PropFrame> ReadCallback;
    public Func<PropFrame, bool> HasValueTest;
  }

  /// <summary>
  /// Calibration descriptor. Both callbacks take the markers-per-frame count as their last
  /// argument, and that count selects the layout.
  /// </summary>
  internal sealed class CalibrationTrackDescriptor
  {
    public MotionCaptureSerializer.CalibrationTrackCode TrackCode;
    public Action<BinaryReader, CalibrationFrame, int> ReadCallback;
    public Action<BinaryWriter, CalibrationFrame, int> WriteCallback;
    public Func<CalibrationFrame, bool> HasValueTest;
  }

  /// <summary>
  /// The Find methods compare these integer values with codes passed to them, so renumbering
  /// changes which descriptor a code resolves to.
  /// </summary>
  internal enum CalibrationTrackCode
  {
    MarkerPositions2D = 11,
    MarkerPosition3D = 12,
    IsGroundPlane = 13,
    MarkerPosition3DValid = 14,
    Inlier = 20,
    Occlusion = 21,
    KinectMarkerPositions3D = 31,
    KinectSkeletons = 32,
    KinectSkeletonBodyIds = 33,
    KinectSkeletonCalibrationResult = 34,
  }

  /// <summary>
  /// The pose codes run 1 to 4; only the first three have working callbacks.
  /// </summary>
  internal enum MocapTrackCode
  {
    Pose3D = 1,
    CoarsePose3D = 2,
    JitterRemovedPose3D = 3,
    PredictedPose3D = 4,
  }

  /// <summary>
  /// Prop codes share the values 31 to 33 with Kinect calibration codes, but each set is looked up
  /// in its own table.
  /// </summary>
  internal enum PropTrackCode
  {
    Pose = 31,
    CoarsePose = 32,
    JitterRemovedPose = 33,
  }
}
