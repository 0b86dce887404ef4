using System;
using SharpDX;

using System.Xml.XPath;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using velveMex;

namespace evveTix.Optics
{
   
   /// <summary>
   /// Represent a camera and compute view and projection matrices.
   /// </summary>
   public class Camera
   {
      /// <summary>
      /// Starts at 320x240, a 75 degree field of view, at the origin and looking down ForwardRH.
      /// </summary>
      public Camera()
      {
         this.width = 320;
         this.height = 240;

         this.rotation = Quaternion.Identity;
         this.position = Vector3.Zero;
         // This needs position already set, because the Target setter measures from it. It
         // replaces the identity rotation and derives altitude, azimuth, roll and targetDistance.
         this.Target = Vector3.ForwardRH;
         this.skew = 0;
         this.pixelAspectRatio = 1f;
         this.principalPoint = Vector2.Zero;
         this.fieldOfView = 75f;

         // This must run last. Until it runs, the projection is the default matrix, so the
         // viewProjection built by the Target setter is not usable until it is rebuilt here.
         this.ResetProjection();
      }

      private static readonly string AttributeFOV = ResourceStrings4.GetString(-194612489);
      private static readonly string AttributePixelAspectRatio = ResourceStrings4.GetString(-194605807);
      private static readonly string AttributeResolutionX = ResourceStrings4.GetString(-194605768);
      private static readonly string AttributeResolutionY = ResourceStrings4.GetString(-194605750);

      /// <summary>
      /// Model name
      /// </summary>
      public string ModelName
      {
         get { return this.modelName; }
         internal set { this.modelName = value; }
      }

      /// <summary>
      /// Get SpecDepthSensorModel class with all sensor-specific constants inside
      /// </summary>
      public SpecDepthSensorModel SpecDepthSensorModel
      {
         get { return DepthSensorsSpecifity.GetSpecModel(this.modelName); }
      }

      /// <summary>
      /// Get the view matrix.
      /// </summary>
      public Matrix View
      {
         get { return this.view; }
         protected set { this.view = value; }
      }

      /// <summary>
      /// Get the projection matrix.
      /// </summary>
      public Matrix Projection
      {
         get { return this.projection; }
         protected set { this.projection = value; }
      }

      /// <summary>
      /// Gets or sets the field of view in degrees. Assume square pixels.
      /// </summary>
      /// <remarks>
      /// Horizontal and vertical fov are computed from this field of view and
      /// from the aspect ratio.
      /// </remarks>
      public float FieldOfViewInDegrees
      {
         get { return this.fieldOfView; }
         set { this.fieldOfView = value; this.ResetProjection(); }
      }

      /// <summary>
      /// Gets or sets the radial distortion
      /// </summary>
      public float K1 { get { return this.k1; } set { this.k1 = value; this.ResetProjection(); } }

      /// <summary>
      /// Gets or sets the radial distortion
      /// </summary>
      public float K2 { get { return this.k2; } set { this.k2 = value; this.ResetProjection(); } }

      /// <summary>
      /// Gets or sets the offset of the center of projection.
      /// </summary>
      public Vector2 PrincipalPoint
      {
         get { return this.principalPoint; }
         set { this.principalPoint = value; this.ResetProjection(); }
      }

      /// <summary>
      /// compute the principal point in pixel coordinates.
      /// </summary>
      public Vector2 PrincipalPointInPixels
      {
         get {
            // Projects the point one unit along the view direction, so skew and principal point
            // offsets show up in the pixel result.
            Vector3 p = this.Project(this.Position + this.Direction);
            return new Vector2(p.X, p.Y);
         }
      }

      /// <summary>
      /// Get the principal point in pixel coordinates from the center of the image.
      /// </summary>
      public string PrincipalPointInPixelsFromCenterString {
         get {
            var pp = this.PrincipalPointInPixels;
            double width = 0.5 * this.ResolutionWidth;
            double height = 0.5 * this.ResolutionHeight;
            string s = string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194605732), pp.X - width, pp.Y - height);
            return s;
         }
      }

      /// <summary>
      /// Gets the focal length in pixel coordinates.
      /// </summary>
      public double FocalLengthInPixels
      {
         get
         {
            // fieldOfView is the diagonal angle. Half the diagonal in pixels is halfHeight *
            // sqrt(1 + ar^2). For 320x240 at 75 degrees: 120 * 1.667 = 200 px, and 200 / tan(37.5)
            // = 260.7 px.
            double centerDistance = 0.5; // see ResetProjection
            double halfHeight = centerDistance * this.ResolutionHeight;
            double length = halfHeight * Math.Sqrt(1 + this.AspectRatio * this.AspectRatio) / Math.Tan(0.5 * MathUtil.DegreesToRadians(this.FieldOfViewInDegrees));
            return length;
         }
      }

      /// <summary>
      /// Gets the radial distortion as a string. Format is invariant.
      /// </summary>
      public string DistortionString {
         get {
            string s = string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194605727), this.K1, this.K2);
            return s;
         }
      }

      /// <summary>
      /// Get or set the skew
      /// </summary>
      public float Skew
      {
         get { return this.skew; }
         set { this.skew = value; this.ResetProjection(); }
      }

      /// <summary>
      /// Get or set the pixel aspect ratio, width/height.
      /// </summary>
      public float PixelAspectRatio
      {
         get { return this.pixelAspectRatio; }
         set { this.pixelAspectRatio = value; this.ResetProjection(); }
      }

      /// <summary>
      /// Offset to manually compensate for the computer interaction with the device, seconds.
      /// </summary>
      public float SyncDelay {
         get { return this.syncDelay; }
         set { this.syncDelay = value; }
      }

      /// <summary>
      /// Get precision indicators
      /// </summary>
      public MultiCameraSystemCalibrationStatistics Stats
      {
         get { return this.stats; }
      }

      /// <summary>
      /// Gets or sets vertical field of view in degrees.
      /// </summary>
      public float VerticalFieldOfViewInDegrees
      {
         get { return MathUtil.RadiansToDegrees(this.verticalFov); }
         set {
            // Keeps the stored horizontal angle and recomputes the diagonal fov and pixel aspect
            // ratio from both before the projection is rebuilt.
            this.verticalFov = MathUtil.DegreesToRadians(value);
            this.ComputeDiagonalFovAndPixelAspectRatio(this.horizontalFov, this.verticalFov);
            this.ResetProjection();
         }
      }

      /// <summary>
      /// Gets or sets horizontal field of view in degrees.
      /// </summary>
      public float HorizontalFieldOfViewInDegrees
      {
         get { return MathUtil.RadiansToDegrees(this.horizontalFov); }
         set {
            // Keeps the stored vertical angle, as the vertical setter does, so either angle can be
            // changed on its own.
            this.horizontalFov = MathUtil.DegreesToRadians(value);
            this.ComputeDiagonalFovAndPixelAspectRatio(this.horizontalFov, this.verticalFov);
            this.ResetProjection();
         }
      }

      /// <summary>
      /// Get the half height of the plane which is 1 m away from the camera's position.
      /// </summary>
      public float UnitHeightAtUnitDistance
      {
         get { return this.unitHeightAtUnitDistance; }
      }

      /// <summary>
      /// Get the half width of the plane which is 1 m away from the camera's position. 
      /// </summary>
      public float UnitWidthAtUnitDistance
      {
         get { return this.unitHeightAtUnitDistance * this.aspectRatio; }
      }

      /// <summary>
      /// Gets the aspect ratio (width/height).
      /// </summary>
      public float AspectRatio
      {
         get { return this.aspectRatio; }
      }

      /// <summary>
      /// Gets or sets the horizontal resolution in pixels.
      /// </summary>
      public int ResolutionWidth
      {
         get { return this.width; }
         set { this.width = value; this.ResetProjection(); }
      }

      /// <summary>
      /// Gets or sets the vertical resolution in pixels.
      /// </summary>
      public int ResolutionHeight
      {
         get { return this.height; }
         set { this.height = value; this.ResetProjection(); }
      }

      /// <summary>
      /// Gets the up vector.
      /// </summary>
      public Vector3 Up
      {
         get { return this.up; }
      }

      /// <summary>
      /// Gets or sets the position.
      /// </summary>
      public Vector3 Position
      {
         get { return this.position; }
         set { this.position = value; this.ResetView(); }
      }

      /// <summary>
      /// Gets the height this camera is over ground. Considers ground as the plane with y = 0.
      /// </summary>
      public float HeightOverGround
      {
         get { return this.position.Y; }
      }

      /// <summary>
      /// Gets or sets the rotation.
      /// </summary>
      public Quaternion Rotation
      {
         get { return this.rotation; }
         set { this.rotation = value; this.ResetView(); }
      }

      /// <summary>
      /// Gets or sets the target point the camera looks at.
      /// </summary>
      public Vector3 Target
      {
         get { return this.position + this.GetViewDirection(); }
         // Sets angles, rotation and targetDistance from the offset, then rebuilds the view. Roll
         // always becomes 0.
         set { this.ResetDirection(value - this.position); this.ResetView(); }
      }

      /// <summary>
      /// Gets or sets the distance to the target.
      /// </summary>
      public float TargetDistance
      {
         get { return this.targetDistance; }
         set { this.targetDistance = value; this.ResetView(); }
      }

      /// <summary>
      /// Get the direction vector of the camera.
      /// </summary>
      public Vector3 Direction
      {
         get
         {
            Vector3 backward = Vector3.ForwardRH;
            // Rotates the unit ForwardRH vector, so the result is unit length whatever
            // targetDistance is.
            Vector3 dir = Vector3.Transform(backward, this.rotation);
            return dir;
         }
      }

      /// <summary>
      /// Gets or sets the altitude in degrees.
      /// </summary>
      public float Altitude
      {
         get { return this.altitude; }
         // The three angle setters rebuild the quaternion from all three stored angles. ResetView
         // then re-derives the angles from that quaternion.
         set { this.altitude = value; this.rotation = this.ToQuaternion(this.altitude, this.azimuth, this.roll); this.ResetView(); }
      }

      /// <summary>
      /// Gets or sets the azimuth in degrees.
      /// </summary>
      public float Azimuth
      {
         get { return this.azimuth; }
         set { this.azimuth = value; this.rotation = this.ToQuaternion(this.altitude, this.azimuth, this.roll); this.ResetView(); }
      }

      /// <summary>
      /// Gets or sets the roll in degrees.
      /// </summary>
      public float Roll
      {
         get { return this.roll; }
         set { this.roll = value; this.rotation = this.ToQuaternion(this.altitude, this.azimuth, this.roll); this.ResetView(); }
      }

      /// <summary>
      /// Gets the transform.
      /// </summary>
      public Matrix Transform
      {
         // Rotation is applied first, then translation.
         get { return this.RotationTransform * Matrix.Translation(this.Position); }
      }

      /// <summary>
      /// Gets the rotation transform only.
      /// </summary>
      public Matrix RotationTransform
      {
         get { return Matrix.RotationQuaternion(this.rotation); }
      }

      /// <summary>
      /// Convenience method to set the position, altitude and azimuth.
      /// </summary>
      public void Set(Vector3 position, float altitude, float azimuth)
      {
         this.SetPositionAndRotationAngles(position, altitude, azimuth, this.roll);
      }

      /// <summary>
      /// Sets the position, altitude, azimuth and roll.
      /// </summary>
      /// <param name="position"></param>
      /// <param name="altitude"></param>
      /// <param name="azimuth"></param>
      /// <param name="roll"></param>
      public void SetPositionAndRotationAngles(Vector3 position, float altitude, float azimuth, float roll)
      {
         // The field is written directly; the ResetView inside SetRotationAngles picks up the new
         // position.
         this.position = position;
         this.SetRotationAngles(altitude, azimuth, roll);
      }

      /// <summary>
      /// Sets the rotation of the camera optimized for view. Assumes the north is pointing in the Unit Z direction when azimuth = 0
      /// </summary>
      /// <param name="altitude">in degrees</param>
      /// <param name="azimuth">in degrees</param>
      /// <param name="roll">in degrees</param>
      public void SetRotationAngles(float altitude, float azimuth, float roll)
      {
         this.altitude = altitude;
         this.azimuth = azimuth;
         this.roll = roll;

         this.rotation = this.ToQuaternion(altitude, azimuth, roll);
         this.ResetView();
      }

      private Quaternion ToQuaternion(float altitude, float azimuth, float roll)
      {
         EulerAngleValue q = new EulerAngleValue();
         q.RX = MathUtil.DegreesToRadians(altitude);
         // Azimuth is negated. ResetView negates RY again when reading it back, so the two
         // conversions stay consistent.
         q.RY = MathUtil.DegreesToRadians(-azimuth);
         q.RZ = MathUtil.DegreesToRadians(roll);

         return q.ToQuaternion();
      }

      private float GetRotationY(Vector3 v1, Vector3 v2)
      {
         Vector2 p1 = new Vector2(v1.X, v1.Z); // on the plane X-Z
         Vector2 p2 = new Vector2(v2.X, v2.Z); // on the plane X-Z
         float angle = VectorAngles.SignedAngle2D(p1, p2);
         return angle;
      }

      private float GetRotationX(Vector3 v1, Vector3 v2)
      {
         Vector2 p1 = new Vector2(v1.Y, v1.Z); // on the plane Y-Z
         Vector2 p2 = new Vector2(v2.Y, v2.Z); // on the plane Y-Z
         float angle = VectorAngles.SignedAngle2D(p1, p2);
         return angle;
      }

      private void ResetDirection(Vector3 viewDirection)
      {
         // A zero offset gives targetDistance 0, so Target then equals Position.
         this.targetDistance = viewDirection.Length();

         // Double cross product with the world up removes the vertical component, leaving the
         // horizontal part of the direction.
         Vector3 vdr = Vector3.Cross(Vector3.Up, Vector3.Cross(viewDirection, Vector3.Up)); // we find the direction of the view direction on the plane X-Z
         float ry = this.GetRotationY(Vector3.ForwardRH, vdr);
         this.azimuth = MathUtil.RadiansToDegrees(ry);
         // Undoing the azimuth brings the direction into the Y-Z plane, where the altitude is
         // measured against ForwardRH.
         Vector3 vdx = Vector3.TransformNormal(viewDirection, Matrix.RotationY(ry)); // and now, on the plane Y-Z
         float rx = this.GetRotationX(Vector3.ForwardRH, vdx);
         this.altitude = MathUtil.RadiansToDegrees(rx);
         this.roll = 0; // to get a roll angle, we should do back-forth transforms for the up vector

         this.rotation = this.ToQuaternion(this.altitude, this.azimuth, this.roll);
      }

      private Vector3 GetViewDirection()
      {
         // Scaled by targetDistance, so Target lies that far from the position along the view
         // direction.
         Vector3 view = Vector3.ForwardRH * this.targetDistance;
         Vector3 a = Vector3.Transform(view, this.rotation);
         return a;
      }

      private void ResetView()
      {
         Vector3 target = this.position + this.GetViewDirection();

         // Up is rotated with the camera, so roll tilts the view matrix.
         this.up = Vector3.Transform(Vector3.Up, this.rotation);
         this.View = Matrix.LookAtRH(this.position, target, this.up);
         this.viewProjection = this.View * this.Projection;
         this.inverseViewProjection = Matrix.Invert(this.viewProjection);

         // Re-derives the angles from the quaternion so altitude, azimuth and roll stay in sync
         // with rotation after any pose change, including a direct Rotation set.
         EulerAngleValue a = new EulerAngleValue(this.rotation);
         this.altitude = MathUtil.RadiansToDegrees((float)a.RX);
         this.azimuth = MathUtil.RadiansToDegrees((float)-a.RY);
         this.roll = MathUtil.RadiansToDegrees((float)a.RZ);
      }

      public const float NearPlane = 0.05f;
      public const float FarPlane = 100f;

      private void ResetProjection()
      {
         // The image aspect ratio times the pixel aspect ratio gives the effective width/height
         // ratio. A height of 0 makes this infinite.
         double ar = width / (double)this.height * this.pixelAspectRatio;
         this.aspectRatio = (float)ar;

         double da = 1f;
         // This is the half diagonal of the image plane at distance 1, because fieldOfView is
         // diagonal. At 75 degrees it is tan(37.5) = 0.767.
         double uh = da * Math.Tan(MathUtil.DegreesToRadians(this.fieldOfView) / 2);
         // Splits the half diagonal into height: uh / sqrt(1 + ar^2). For ar 4/3 that is 0.767 /
         // 1.667 = 0.460, giving a vertical fov of 2*atan(0.460) = 49.4 degrees.
         double unitHeight = Math.Sqrt(uh * uh / (1 + ar * ar));
         this.unitHeightAtUnitDistance = (float)unitHeight;

         this.verticalFov = (float)(2.0 * Math.Atan(unitHeight / da));

         double unitWidth = unitHeight * ar;
         // For ar 4/3: unitWidth = 0.614, so the horizontal fov is 63.1 degrees.
         this.horizontalFov = (float)(2.0 * Math.Atan(unitWidth / da));

         this.projection = Matrix.PerspectiveFovRH(this.verticalFov, this.aspectRatio, Camera.NearPlane, FarPlane); // note the distortion cannot be taken into account
         // Skew and the principal point are written into matrix terms that are multiplied by y and
         // z, so they shift x and y in clip space in proportion to depth.
         this.projection.M21 = this.skew;
         this.projection.M31 = this.principalPoint.X;
         this.projection.M32 = this.principalPoint.Y;

         // This uses the current view, so it must be rebuilt whenever the projection changes, or
         // Project and Unproject fall out of step.
         this.viewProjection = this.view * this.projection;
         this.inverseViewProjection = Matrix.Invert(this.viewProjection);
      }

      private void ComputeDiagonalFovAndPixelAspectRatio(float horizontalFov, float verticalFov)
      {
         double tanh = Math.Tan(horizontalFov / 2f);
         double tanv = Math.Tan(verticalFov / 2f);
         // t is the tangent of the half diagonal angle, the inverse of the split in
         // ResetProjection.
         double t = Math.Sqrt(tanh * tanh + tanv * tanv);

         // This is the part of the horizontal/vertical tangent ratio that the resolution does not
         // explain. Square pixels with matching angles give 1.
         this.pixelAspectRatio = (float)(tanh / tanv / (width / (double)this.height));
         this.fieldOfView = 2 * MathUtil.RadiansToDegrees((float)Math.Atan(t));
      }

      /// <summary>
      /// Clones the object.
      /// </summary>
      public Camera Clone()
      {
         // Matrices and vectors are structs, so MemberwiseClone copies them. The stats object is
         // cloned so the copies do not share it.
         Camera clone = (Camera)this.MemberwiseClone();
         clone.stats = this.stats.Clone();
         return clone;
      }

      /// <summary>
      /// Copy to the given instance. 
      /// </summary>
      /// <param name="clone"></param>
      public void CopyTo(Camera clone)
      {
         clone.altitude = this.altitude;
         clone.aspectRatio = this.aspectRatio;
         clone.azimuth = this.azimuth;
         clone.targetDistance = this.targetDistance;
         clone.fieldOfView = this.fieldOfView;
         clone.height = this.height;
         clone.inverseViewProjection = this.inverseViewProjection;
         clone.k1 = this.k1;
         clone.k2 = this.k2;
         clone.principalPoint = this.principalPoint;
         clone.skew = this.skew;
         clone.position = this.position;
         clone.projection = this.projection;
         clone.roll = this.roll;
         clone.rotation = this.rotation;
         clone.syncDelay = this.syncDelay;
         // stats is cloned for the same reason as in Clone.
         clone.stats = this.stats.Clone();
         clone.unitHeightAtUnitDistance = this.unitHeightAtUnitDistance;
         clone.up = this.up;
         clone.verticalFov = this.verticalFov;
         clone.horizontalFov = this.horizontalFov;
         clone.view = this.view;
         clone.viewProjection = this.viewProjection;
         clone.width = this.width;

         clone.pixelAspectRatio = this.pixelAspectRatio;
         clone.modelName = this.modelName;
      }

      /// <summary>
      /// project
      /// </summary>
      /// <param name="source">The source unprojected 3D point</param>
      /// <returns></returns>
      public Vector3 Project(Vector3 source)
      {
         Vector3 v = this.ProjectToHomogeneousCoordinates(source);

         // Maps NDC x from [-1, 1] to [0, width] and flips y so the pixel origin is top-left. For
         // 320x240, NDC (0,0) becomes (160,120). Z stays NDC depth.
         v.X = (v.X + 1.0f) * 0.5f * this.width;
         v.Y = (-v.Y + 1.0f) * 0.5f * this.height;

         return v;
      }

      /// <summary>
      /// project to homogeneous coordinates
      /// </summary>
      /// <param name="source">The source unprojected 3D point</param>
      /// <returns></returns>
      public Vector3 ProjectToHomogeneousCoordinates(Vector3 source)
      {
         Vector4 v4 = Vector3.Transform(source, this.viewProjection);
         // Divides by W. A point with W 0, on the camera plane, gives infinities, and a point
         // behind the camera has negative W.
         return (Vector3)(v4) / v4.W;
      }

      /// <summary>
      /// Project the height h at a given distance.
      /// </summary>
      /// <param name="h">The source unprojected height</param>
      /// <returns></returns>
      public float Project(float h, float distance)
      {
         // lo is the half height visible at that distance. With unitHeight 0.460, h=1 at distance
         // 2 on a 240 px image: 1 / 0.921 * 120 = 130 px.
         float lo = this.unitHeightAtUnitDistance * distance;
         return h / lo * 0.5f * this.height;
      }

      /// <summary>
      /// Unproject
      /// </summary>
      /// <param name="source">The source 3D point</param>
      /// <returns></returns>
      public Vector3 Unproject(Vector3 source)
      {
         // This is the exact inverse of the pixel mapping in Project. Z must be an NDC depth, for
         // example 0 for the near plane.
         source.X = (source.X / this.width) * 2f - 1f;
         source.Y = -((source.Y / this.height) * 2f - 1f);

         Vector4 vv = Vector3.Transform(source, this.inverseViewProjection);
         return (Vector3)(vv) / vv.W;
      }

      /// <summary>
      /// Serialize the camera.
      /// </summary>
      /// <param name="doc"></param>
      /// <param name="node"></param>
      public void Serialize(XmlDocument doc, XmlNode node)
      {
         // create this
         XmlElement camera = doc.CreateElement(this.GetType().Name); // "Camera"
         // Only fov, pixel aspect ratio, resolution, position and rotation are written.
         // Deserialize reads back the same set.
         node.AppendChild(camera);

         // attributes
         XmlHelpers.AddAttribute(doc, camera, Camera.AttributeFOV, this.FieldOfViewInDegrees);
         // These attribute names must match the ones compared in Deserialize.
         XmlHelpers.AddAttribute(doc, camera, Camera.AttributePixelAspectRatio, this.PixelAspectRatio);
         XmlHelpers.AddAttribute(doc, camera, Camera.AttributeResolutionX, this.ResolutionWidth);
         XmlHelpers.AddAttribute(doc, camera, Camera.AttributeResolutionY, this.ResolutionHeight);

         XmlHelpers.WriteVector3(doc, camera, this.Position);
         XmlHelpers.WriteRotation(doc, camera, this.Rotation);
      }

      /// <summary>
      /// Deserialize the cameras.
      /// </summary>
      /// <param name="doc"></param>
      /// <returns></returns>
      public static List<Camera> Deserialize(XPathDocument doc)
      {
         List<Camera> cameras = new List<Camera>();
         Camera camera; XPathNavigator navChild; XPathNodeIterator iterChild;

         XPathNavigator navigator = doc.CreateNavigator();
         navigator.MoveToChild(XPathNodeType.Element);
         string formattedClassType = String.Empty;
         // The namespace is used for lookups only when the root element carries attributes;
         // otherwise the empty namespace is used.
         if (navigator.HasAttributes)
            formattedClassType = navigator.NamespaceURI;

         XPathNodeIterator iter = navigator.SelectChildren(typeof(Camera).Name, formattedClassType);
         while (iter.MoveNext())
         {
            camera = new Camera();

            navChild = iter.Current;
            iterChild = navChild.Select(ResourceStrings4.GetString(-194532332));
            while (iterChild.MoveNext())
            {
               string name = iterChild.Current.Name;

               if (name == Camera.AttributeFOV)
               {
                  // These fields are written directly, so the projection is not rebuilt per
                  // attribute. OnDeserialization rebuilds it once. Unknown attributes are ignored,
                  // and a malformed number throws FormatException.
                  camera.fieldOfView = float.Parse(iterChild.Current.Value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat);
               }
               else if (name == Camera.AttributePixelAspectRatio)
               {
                  camera.pixelAspectRatio = float.Parse(iterChild.Current.Value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat);
               }
               else if (name == Camera.AttributeResolutionX)
               {
                  // The resolution properties each rebuild the projection. The final rebuild in
                  // OnDeserialization still decides the result.
                  camera.ResolutionWidth = Int32.Parse(iterChild.Current.Value, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat);
               }
               else if (name == Camera.AttributeResolutionY)
               {
                  camera.ResolutionHeight = Int32.Parse(iterChild.Current.Value, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat);
               }
            }

            // Written straight to the fields; the angles are re-derived in OnDeserialization.
            camera.rotation = XmlHelpers.ReadQuaternion(navChild, formattedClassType);
            camera.position = XmlHelpers.ReadVector3(navChild, formattedClassType);

            camera.OnDeserialization();

            cameras.Add(camera);
         }

         return cameras;
      }

      private void OnDeserialization()
      {
         this.aspectRatio = width / (float)this.height;
         // A stored 0 would make the aspect ratio 0, so it falls back to square pixels.
         if(this.pixelAspectRatio == 0f)
            this.pixelAspectRatio = 1f;

         // ResetView comes first so the angles and view match the loaded rotation. ResetProjection
         // then recomputes the aspect ratio and rebuilds viewProjection from that view.
         this.ResetView();
         this.ResetProjection();
      }

      private string modelName;

      // view projection
      private Matrix view;
      private Matrix projection;

      // calibration data
      private float fieldOfView; // along the "y" axis, in degrees
      protected float pixelAspectRatio = 1f;
      protected float k1; // distortion
      protected float k2; // distortion
      protected Vector2 principalPoint; // Position of the center of projection
      protected float skew;
      protected float syncDelay; // delay to account for usb latency, in seconds

      // stats
      private MultiCameraSystemCalibrationStatistics stats = new MultiCameraSystemCalibrationStatistics();

      // computed data each time projection params change
      private Matrix viewProjection;
      private Matrix inverseViewProjection; // to be used in unproject
      private float verticalFov;
      private float horizontalFov;
      private float unitHeightAtUnitDistance;
      private float aspectRatio;
      private int width;
      private int height;

      // computed data each time pose params change
      private Vector3 up;

      // The state of the camera - all three must be kept in sync
      // ----------------------------
      // pitch , yaw, roll : angles
      private float targetDistance = 1f;
      // position of the camera in world coordinates
      private Vector3 position;
      private Quaternion rotation;
      private float altitude;
      private float azimuth;
      private float roll;

      public const float NegativeEpsilon = -1e-45f;
      public const float PositiveEpsilon = 1e-45f;
   }
}
