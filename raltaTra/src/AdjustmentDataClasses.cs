/*
 * Plain data holders with no logic of their own. SourceData gathers adjustment input keyed by uint
 * ids: control points, camera exterior and interior orientations, image observations,
 * camera-to-camera distances, time-shift settings and solver options. Observations link a camera
 * id and a point id to image coordinates, and CameraToCameraIntOr links a camera id to a key in
 * CameraIntOrs. Approximation holds starting values under the same kinds of ids and reuses
 * SourceData.CameraIntOr. Nothing here checks that ids agree across these collections.
 */
using System.Collections.Generic;

namespace raltaTra {
  public struct Point2D {
    public double X;
    public double Y;
    public Point2D(double ix, double iy) { X=ix; Y=iy; }
  }
  public struct Point3D {
    public double X;
    public double Y;
    public double Z;
    public Point3D(double ix, double iy, double iz) { X=ix; Y=iy; Z=iz; }
  }
  public struct Quaternion {
    public double QW;
    public double QX;
    public double QY;
    public double QZ;
    public Quaternion(double qw, double qx, double qy, double qz) { QW=qw; QX=qx; QY=qy; QZ=qz; }
  }

  public class SourceData {
    public class AdjustmentOptions {
      public int NThreads;
      public bool CalibrateIntOrF;
      public bool CalibrateIntOrPP;
      public bool CalibrateIntOrDistortion;
      public bool CalibrateTimeShift;
      public bool ExcludeNoApproxPoints;

      /// <summary>
      /// A new options object uses one thread and has every flag false.
      /// </summary>
      public AdjustmentOptions() {
        NThreads = 1;
        CalibrateIntOrF = false;
        CalibrateIntOrPP = false;
        CalibrateIntOrDistortion = false;
        CalibrateTimeShift = false;
        ExcludeNoApproxPoints = false;
      }
    }

    public class CameraIntOr {
      public double F;
      public Point2D PrincipalPoint;
      public double K1;
      public double K2;

      /// <summary>
      /// PrincipalPoint is not assigned, so it stays at the struct default of (0, 0).
      /// </summary>
      public CameraIntOr() {
        F = 0;
        K1 = 0;
        K2 = 0;
      }
    }
    public class CameraExtOr {
      public Point3D Position;
      public Point3D PositionRStdev;
      public Quaternion Rotation;
      public double RotationRStdev;

      /// <summary>
      /// Position, PositionRStdev and Rotation keep their struct defaults, so the quaternion starts
      /// with all four components 0 rather than as an identity rotation.
      /// </summary>
      public CameraExtOr() {
        RotationRStdev = 0;
      }
    }

    /// <summary>
    /// None of these dictionaries has an initializer, so each is null until assigned, even though
    /// Metadata itself is created below.
    /// </summary>
    public class AdjustmentMetadata {
      public Dictionary<uint, string> PointNames;
      public Dictionary<uint, string> CameraNames;
      public Dictionary<uint, string> IntOrNames;
    };
    public struct Observation {
      public uint CameraId;
      public uint PointId;
      public Point2D Coordinates;
    }
    public struct CameraDistance {
      public uint CameraId1;
      public uint CameraId2;
      public double Distance;
      public double DistanceRStdev;
    }

    public Dictionary<uint, Point3D> Gcps = new Dictionary<uint, Point3D>();
    public Point3D GcpRStdev = new Point3D();
    public Dictionary<uint, CameraExtOr> CameraExtOrs = new Dictionary<uint, CameraExtOr>();
    /// <summary>
    /// Keyed by camera id, with each value a key into CameraIntOrs, so several cameras can share
    /// one interior orientation.
    /// </summary>
    public Dictionary<uint, uint> CameraToCameraIntOr = new Dictionary<uint, uint>();
    public Dictionary<uint, CameraIntOr> CameraIntOrs = new Dictionary<uint, CameraIntOr>();
    public List<Observation> Observations = new List<Observation>();
    public List<CameraDistance> CameraDistances = new List<CameraDistance>();
    public uint TimeShiftFixedCamera = 0;
    /// <summary>
    /// No initializer, so this stays null until assigned.
    /// </summary>
    public uint[] TimeShiftPointSequence;
    public Point2D ObservationRStdev = new Point2D();

    public AdjustmentMetadata Metadata = new AdjustmentMetadata();
    public AdjustmentOptions Options = new AdjustmentOptions();
  }
  public class Approximation {
    public class CameraExtOr {
      public Point3D Position;
      public Quaternion Rotation;
    };

    public Dictionary<uint, Point3D> Points = new Dictionary<uint, Point3D>();
    public Dictionary<uint, CameraExtOr> ExtOrs = new Dictionary<uint, CameraExtOr>();
    public Dictionary<uint, SourceData.CameraIntOr> IntOrs = new Dictionary<uint, SourceData.CameraIntOr>();
    /// <summary>
    /// Unlike the other collections in this class, this one has no initializer and starts as null.
    /// </summary>
    public Dictionary<uint, double> TimeShifts;
  }

  public class PointInlierData {
    public bool Is3D = false;
    /// <summary>
    /// Being a set, adding the same camera id twice keeps a single entry.
    /// </summary>
    public HashSet<uint> Cameras = new HashSet<uint>();
  }
}
