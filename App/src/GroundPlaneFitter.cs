/*
 * Fits a ground plane to marker samples flagged as ground in the calibration frames, then writes
 * the rotation and offsets that bring that plane level into the project's calibration header.
 * RunCalibration collects the flagged points inside the region of interest and fits a plane when
 * there are at least three. The plane's normal is oriented by scoring marker motion, and
 * ApplyGroundPlane and then the completion notice are queued on the dispatcher captured at
 * construction. The groundPlane field carries the fit from RunCalibration to the queued
 * ApplyGroundPlane call. MarkGroundMarkers flags inliers near zero height and then runs the
 * calibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using System.Windows.Threading;
using evveTix;
using evveTix.Optics;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;

internal sealed class GroundPlaneFitter
{
 private MotionProject project;
 private Dispatcher dispatcher;
 private CharacterViewport viewport;
 private System.EventHandler completed;
 private Plane groundPlane;
 private bool useLowestMarkerFallback;
 private float groundTolerance = 0.01f;

   public GroundPlaneFitter(MotionProject project, CharacterViewport viewport, System.EventHandler completed, bool useLowestMarkerFallback = false)
   {
     this.viewport = viewport;
     this.project = project;
     this.completed = completed;
     this.useLowestMarkerFallback = useLowestMarkerFallback;

     // Captures the constructing thread's dispatcher, so the queued plane application and
     // completion callback later run on that thread.
     dispatcher = Dispatcher.CurrentDispatcher;
   }

 protected delegate void PlaneFitCallback(List<Vector3> p);
 protected delegate void PlaneFitStepCallback(List<Vector3> g, int p);

 // Area of a triangle through Heron's formula
 public static float TriangleArea(Vector3 threePoint1, Vector3 threePoint2, Vector3 threePoint3)
 {
   Vector3 d = threePoint1 - threePoint2;
   float a = d.Length();
   d = threePoint2 - threePoint3;
   float b = d.Length();
   d = threePoint3 - threePoint1;
   float c = d.Length();

   // s is the semi-perimeter; sides 3, 4, 5 give s = 6 and sqrt(6*3*2*1) = 6, while collinear
   // points give zero.
   float s = (a + b + c) / 2.0f;
   return (float)Math.Sqrt(s * (s - a) * (s - b) * (s - c));
 }

 private void ApplyGroundPlane(List<Vector3> points)
 {
   // Normalizes the stored normal in place so the dot products below are distances measured along
   // a unit vector.
   groundPlane.Normal.Normalize();
   float bias = 0.0f;
   int i;
   for (i = 0; i < points.Count; i++)
   {
     bias += Plane.DotNormal(groundPlane, points[i]);
   }
   // The list is never empty here: RunCalibration passes at least three points, or one point added
   // by FitPlaneFromLowestMarker. D becomes the mean projection, so points at 0.01 and 0.03 along
   // a unit +Y normal give 0.02.
   bias /= points.Count;
   groundPlane.D = bias;

   var q1 = VectorAngles.RotationBetweenVectors(groundPlane.Normal, Vector3.Up);  // quaternion that rotates the normal to +Y
   var t = groundPlane.D;

   project.GetCalibrationHeader().CameraSystemGroundTranslation = -t;
   project.GetCalibrationHeader().CameraSystemGroundRotation = q1;
   // The horizontal offset is reset here and may be set again by CenterGroundTranslation, which
   // runs last.
   project.GetCalibrationHeader().CameraSystemGroundTranslation3 = Vector3.Zero;

   project.GetCalibrationHeader().CameraSystemTranslation.Y = 0.025f;
   // The camera transform is applied before FlipIfCamerasBelow, which reads each camera's height
   // over ground to decide on the flip.
   project.ApplyCameraTransform(true);

   FlipIfCamerasBelow(project);
   CenterGroundTranslation();
 }

 private void CenterGroundTranslation()
 {
   int i;

   Vector3 ground3 = Vector3.Zero;

   // Averages the negated positions of valid inlier markers that have 2D positions over the region
   // of interest, then drops Y. For example, markers at x = 1 and x = 3 give an offset of x = -2.
   if (project.GetCalibrationFrames() != null)
   {
     int j, count = 0;
     for (j = project.RegionOfInterest.BeginFrame; j <= project.RegionOfInterest.EndFrame; j++)
     {
       for (i = 0; i < project.GetCharacters().Length; i++)
       {
         // Any character frame with KeyPose2 set in the range stops the centering entirely, leaving
         // the horizontal offset at zero.
         if (project.GetCharacters()[i].Frames[j].KeyPose2 != null)
           return;
       }

       var fr = project.GetCalibrationFrames()[j];
       for (i = 0; i < project.GetMarkersPerFrame(); i++)
       {
         if (fr.MarkerPosition3DValid[i] && fr.IsInlier[i] && fr.MarkerPositions2D != null)
         {
           ground3 -= fr.MarkerPosition3D[i];
           count++;
         }
       }

     }

     // With no counted markers the horizontal offset stays at the zero set in ApplyGroundPlane.
     if (count > 0)
     {
       ground3 /= count;
       ground3.Y = 0.0f;

       project.GetCalibrationHeader().CameraSystemGroundTranslation3 = ground3;
     }
   }
 }

 public bool HasValidCameraLayout()
 {
   var cams = project.GetCameras();
   // A plane is fitted through the camera positions, and its normal is compared with the vertical
   // axis.
   Vector3 Nnew = MatrixConverter2.FitPlane(cams.Select(c =>
   {
     evveTix.Optics.Camera c1 = c;
     return c1.Position;
   }).ToList()).Normal;
   var normalAngle = Vector3.Dot(Nnew, Vector3.UnitY);

   var below = project.GetCameras().Count(delegate (Camera a)
   {
     Camera c = a;
     return c.HeightOverGround < 0.0f;
   });

   var cams4 = project.GetCameras().Count(a =>
   {
     Camera c = a;
     return System.Math.Abs(c.Altitude) > 100;
   });

   // A camera plane whose normal is more than about 60 degrees from vertical counts as valid.
   // Otherwise a mix of cameras above and below ground is valid. When all cameras are on one side,
   // the layout is valid only if more than half have an absolute altitude over 100; with 8
   // cameras, 5 such cameras pass and 4 do not.
   if (!(Math.Abs(normalAngle) < 0.5))
   {
     if (below <= 0 || below == project.GetCameras().Count)
     {
       return cams4 > project.GetCameras().Count / 2;
     }
   }

   return true;
 }

 public void RunCalibration(out bool valid)
 {
   valid = false;
   // When a calibration result exists, the transform is applied and incomplete results are
   // triangulated again before ground points are read.
   if (project.GetCalibrationHeader().CalibrationResultCaptured())
   {
     project.ApplyUnityTransform();
     if (project.GetCalibrationHeader().CalibrationResultIncomplete())
     {
       var ccresult = new ReprojectionAnalyzer(project);
       ccresult.TriangulateFrames();
     }
   }

   var pointList = CollectGroundPoints(project);
   if (pointList.Count >= 3)
   {
     groundPlane = FitPlane(project, pointList);
     // valid is true only on this path; the lowest-marker fallback still applies a plane but
     // leaves valid false.
     dispatcher.BeginInvoke(new PlaneFitCallback(ApplyGroundPlane), DispatcherPriority.Background, pointList);
     valid = true;
   }
   else if (useLowestMarkerFallback)
   {
     FitPlaneFromLowestMarker(pointList);
     dispatcher.BeginInvoke(new PlaneFitCallback(ApplyGroundPlane), DispatcherPriority.Background, pointList);
   }

   // Queued at the same Background priority after the plane application, so the viewport redraw
   // and completion event come after the header is updated.
   dispatcher.BeginInvoke(new System.Action(NotifyCompleted), DispatcherPriority.Background);
 }

 private void NotifyCompleted()
 {
   viewport.DrawAndPresent();
   completed(this, new System.EventArgs());
 }

 public void MarkGroundMarkers()
 {
   if (project.GetCalibrationFrames() != null)
   {
     for (var i = project.RegionOfInterest.BeginFrame; i <= project.RegionOfInterest.EndFrame &&
       i < project.GetCalibrationFrames().Length; i++)
     {
       var frame = project.GetCalibrationFrames()[i];
       for (var k = 0; k < project.GetMarkersPerFrame(); k++)
       {
         // Flags are only ever set, never cleared, and only inliers within groundTolerance (0.01)
         // of Y = 0 qualify.
         if (frame.MarkerPosition3DValid[k] && frame.IsInlier[k] && Math.Abs(frame.MarkerPosition3D[k].Y) < groundTolerance)
         {
           frame.IsGroundPlane[k] = true;         //  samples to ground must be inliers
         }
       }
     }

     // The validity result is discarded; the completion event fires either way.
     RunCalibration(out _);
   }
 }

 private static List<Vector3> CollectGroundPoints(MotionProject act)
 {
   List<Vector3> list = new List<Vector3>();
   for (int j = act.RegionOfInterest.BeginFrame; j <= act.RegionOfInterest.EndFrame; j++)
   {
     var fr = act.GetCalibrationFrames()[j];
     for (var k = 0; k < act.GetMarkersPerFrame(); k++)
     {
       // A marker flagged in several frames contributes one point per frame.
       if (fr.IsGroundPlane[k] && fr.MarkerPosition3DValid[k])
       {
         list.Add(fr.MarkerPosition3D[k]);
       }
     }
   }
   return list;
 }

 public static Plane FitPlane(MotionProject act, List<Vector3> pointList)
 {
   Plane result = MatrixConverter2.FitPlane(pointList);
   OrientPlaneNormal(act, ref result);
   return result;
 }

 public static float ScoreNormalDirection(Plane plane, IReadOnlyList<CalibrationFrame> fr,
           int firstFrame, int lastFrame, int stride)
 {
   int m;
   int i;
   double dotSum = 0, tot = 0;
   CalibrationFrame frp = null;

   // Each marker's signed distance to the plane is weighted by how far that marker index moved
   // since the previous sampled frame. The first sampled frame only becomes the previous one.
   for (i = firstFrame; i <= lastFrame; i += stride)
   {
     CalibrationFrame fri = fr[i];
     for (m = 0; m < fri.MarkerPosition3D.Length; m++)
     {
       if (fri.MarkerPosition3DValid[m] && fri.IsInlier[m] && frp != null)
       {
         SharpDX.Vector3 v_i = fri.MarkerPosition3D[m];
         double dist = Vector3.Distance(v_i, frp.MarkerPosition3D[m]);  // votes are weighted by interframe distances -- allows to get the prominent direction of marker velocities over the trial

         var dot = Vector3.Dot(plane.Normal, v_i) + plane.D;
         dotSum += dot * dist;
         tot += Math.Abs(dot) * dist;
       }
     }
     frp = fri;
   }

   if (tot == 0.0) return 0.5f;
   // The result maps to the range 0 to 1, with 0.5 when nothing contributes. For example, weight 2
   // at distance +0.1 and weight 1 at -0.1 give dotSum 0.1 and tot 0.3, so the score is about
   // 0.667.
   return (float)(0.5 + 0.5 * dotSum / tot);
 }

 private static void OrientPlaneNormal(MotionProject act, ref Plane plane)
 {
   // The normal and D flip only for scores strictly below 0.5, so it ends up facing the side where
   // moving markers mostly lie.
   if (ScoreNormalDirection(plane, act.GetCalibrationFrames(), act.RegionOfInterest.BeginFrame, act.RegionOfInterest.EndFrame, 1) < 0.5)
   {
     plane.Normal = -plane.Normal;
     plane.D = -plane.D;
   }
 }

 private static void FlipIfCamerasBelow(MotionProject act)    // adjust camera rotation, so that the majority of cameras will be above the ground plane
 {                                  
   int numBelow = 0;
   for (int i = 0; i < act.GetCameras().Count; i++)
   {
     if (act.GetCameras()[i].HeightOverGround < 0.0f)
     {
       numBelow++;
     }
   }
   // The flip happens only when strictly more than half of the cameras are below the ground.
   if (2 * numBelow > act.GetCameras().Count)
   {
     // This is a half turn taking down to up, composed in front of the existing ground rotation.
     var q = VectorAngles.RotationBetweenVectors(-Vector3.Up, Vector3.Up);
     act.GetCalibrationHeader().CameraSystemGroundRotation = q * act.GetCalibrationHeader().CameraSystemGroundRotation;
     act.GetCalibrationHeader().CameraSystemTranslation.Y = 0.05f;

     act.ApplyCameraTransform(false);
   }
 }

 // compute the ground plane from the lowest marker sample along the principal direction
 private void FitPlaneFromLowestMarker(List<Vector3> pointList)
 {
   // The normal comes from the project's principal direction instead of a fit.
   zalleLixMath.Vector3d normalDir = ReprojectionAnalyzer.GetPrincipalDirection(project);

   int frame, i, frameOflowestMarker = -1;
   // find the global minimum marker
   int indexOflowestMarker = -1;
   double minValue = double.MaxValue;
   for (frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
   {
     var fr = project.GetCalibrationFrames()[frame];
     for (i = 0; i < project.GetMarkersPerFrame(); i++)
     {
       if (fr.MarkerPosition3DValid[i] && fr.IsInlier[i])
       {
         Vector3 m = fr.MarkerPosition3D[i];
         double p = normalDir | VectorConversions.ToZalleLixMathVector3d(m);
         if (p < minValue)
         {
           minValue = p;
           frameOflowestMarker = frame;
           indexOflowestMarker = i;
         }
       }
     }
   }

   if (frameOflowestMarker != -1)
   {
     // D is the negated minimum projection, so the lowest marker lies on the plane. That marker is
     // added to the list, and ApplyGroundPlane later recomputes D from this single point.
     groundPlane = new Plane((float)normalDir.X, (float)normalDir.Y, (float)normalDir.Z, -(float)minValue);
     pointList.Add(project.GetCalibrationFrames()[frameOflowestMarker].MarkerPosition3D[indexOflowestMarker]);
   }
   else
   {
     // Without any valid inlier marker, the plane passes through the origin, and the origin
     // becomes the only point used by ApplyGroundPlane.
     groundPlane = new Plane((float)normalDir.X, (float)normalDir.Y, (float)normalDir.Z, 0);
     pointList.Add(Vector3.Zero);
   }
 }

}
