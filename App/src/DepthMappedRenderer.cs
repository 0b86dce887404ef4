/*
 * Estimates the 3D camera-space point behind a 2D point in one camera's video. Each
 * MapPixelToWorld call renders that camera's background through two effects into the shared
 * MappedPixels buffer. It then maps the point at a default distance and asks the derived
 * AverageAround for a nearby depth. It refines that depth with a weighted window average and looks
 * the point up in the camera's depth-to-camera-space table. The constructor prepares one mapper
 * and one default distance per scene camera, indexed like the camera list.
 */
using System;
using System.Linq;

    abstract class DepthMappedRenderer: PlaybackStage
    {
        protected readonly SharpDX.Vector4[] MappedPixels;
        private readonly velveMex.ISubpixelColorToDepthMapper [] _depthToColorMappers;
		private readonly short [] distances;

		protected abstract float AverageAround(SharpDX.Rectangle area, out int selected);

		public DepthMappedRenderer(MotionCaptureSession captureContext) : base(captureContext, true)
        {
            // Construction throws InvalidOperationException unless the project has secondary video
            // and background-and-skeleton data and the player supplies depth-to-color mapping.
            if (!captureContext.ProjectDescriptor.HasSecondaryVideo() || !captureContext.ProjectDescriptor.HasBackgroundAndSkeleton() || !captureContext.GetVideoPlayer().HasDepthToColorMapping)
                throw new InvalidOperationException();

            PrimaryCamera = new velveMex.SensorCameraInfo(captureContext.GetVideoPlayer().PrimaryVideoWidth, captureContext.GetVideoPlayer().PrimaryVideoHeight);
            SensorSecondaryCameraInfo = new velveMex.SensorCameraInfo(captureContext.GetVideoPlayer().SecondaryVideoWidth, captureContext.GetVideoPlayer().SecondaryVideoHeight);
            

            _colorTransform = new CameraTextureEffect(captureContext.Scene.Content, PixelFormats2.Rgba32Float, PrimaryCamera.Width, PrimaryCamera.Height, 1.0);
            _analizeTransform = new CameraSpaceEffect(captureContext.Scene.Content, PrimaryCamera.Width, PrimaryCamera.Height);

            // One Vector4 per primary pixel in row-major order, overwritten by every
            // CreateBackground call; only entries with W above zero take part in the averaging
            // below.
            MappedPixels = new SharpDX.Vector4[PrimaryCamera.Width * PrimaryCamera.Height];
            _depthToColorMappers = new velveMex.ISubpixelColorToDepthMapper[captureContext.Scene.Cameras.Count];
            distances = new short[_depthToColorMappers.Length];
        
            
            for (int i = 0; i < _depthToColorMappers.Length; i++)
            {
                _depthToColorMappers[i] = ColorMapperFactory.CreateSubpixelColorToDepthMapper(PrimaryCamera, SensorSecondaryCameraInfo, captureContext.GetVideoPlayer().DepthToColorApproximations[i]);
                var camera = captureContext.Project.GetCameraList()[i];
                var model = velveMex.DepthSensorsSpecifity.GetSpecModel(camera.ModelName);
                // Default distances are stored in millimetres (2.5 m becomes 2500), which keeps
                // them within a short up to 32767 mm.
                distances[i] = (short)(velveMex.DepthSensorsSpecifity.DefaultDistanceFromCameraToPersonMeters(model, camera.VerticalFieldOfViewInDegrees) * 1000);
            }
        }

		protected  System.Nullable<SharpDX.Vector3> MapPixelToWorld(int i, SharpDX.Vector2 pos)
		{
			var mapper = this._depthToColorMappers [i];
			var camera = this.GetCamera (i);
			var forSize = this.context.GetVideoPlayer().PrimaryVideoTextures [i];
			var background = this.context.GetVideoPlayer().PrimaryBackgroundTextures [i];

			// Refreshes MappedPixels for camera i first, so the windows read below hold this
			// camera's depth rather than the last camera mapped.
			this.CreateBackground (forSize, (SharpDX.Toolkit.Graphics.Texture2D)background, camera);
			double xbase, yBase;
			mapper.Map (pos.X, pos.Y, this.distances [i], out xbase, out yBase);
			var basePoint = PixelCenter (xbase, yBase);
			var resultPart = this.ColoredPixelArea (basePoint);


			int selected;
			var middlePixelValue = this.AverageAround (resultPart, out selected);

			// A selected count of zero means AverageAround found no depth near the first guess,
			// and the method returns null.
			if (selected > 0)
			{
				int x, y;
				var distance = DistanceFromDeptData (middlePixelValue);
				mapper.Map (pos.X, pos.Y, distance, out xbase, out yBase);
				// Map our colorXY to depthXY.
				basePoint = PixelCenter (xbase, yBase);
				resultPart = this.ColoredPixelArea (basePoint);

				var sum = 0.0;
				var count = 0.0;
				for (y = resultPart.Top; y < resultPart.Bottom; y++)
				{
					for (x = resultPart.Left; x < resultPart.Right; x++)
					{
						var pixelValue = this.MappedPixels[x + y * this.PrimaryCamera.Width];
						
						if (pixelValue.W > 0 && Math.Abs (pixelValue.Z - middlePixelValue) < 0.1f)
						{	// Average only if we find some depth in the window.
							// The weight drops with offset from the centre, and vertical offsets
							// count half: dx 2 and dy 4 give 1/(1+2+2) = 0.2.
							var d = 1.0 / (1.0 + Math.Abs (x - basePoint.X) + Math.Abs (y - basePoint.Y) / 2.0);
							sum += pixelValue.Z * d;
							count += d;
						}
					}
				}

				// If no pixel lay within 0.1 of the first estimate, the coordinates from the
				// previous remap and the unrefined depth are kept.
				if (count > double.Epsilon)
				{	// Update depth
					middlePixelValue = (float)(sum / count);
					distance = DistanceFromDeptData (middlePixelValue);
					mapper.Map (pos.X, pos.Y, distance, out xbase, out yBase);
				}

				return this.ColorPointToDepthPoint (i, xbase, yBase, middlePixelValue);
			}
			return null;
		}

		private evveTix.Optics.Camera GetCamera (int i)
		{
			var cameras = this.context.Project.GetCameraList();
			var camera = cameras[i].Clone();
			camera.Rotation = SharpDX.Quaternion.Identity;
			camera.Position = SharpDX.Vector3.Zero;

			return camera;
		}

		protected readonly velveMex.SensorCameraInfo PrimaryCamera;
		protected readonly velveMex.SensorCameraInfo SensorSecondaryCameraInfo;

		readonly CameraTextureEffect _colorTransform;
		readonly CameraSpaceEffect _analizeTransform;

		void CreateBackground(SharpDX.Toolkit.Graphics.Texture2DBase forSize, SharpDX.Toolkit.Graphics.Texture2D src, evveTix.Optics.Camera camera)
		{
			var mappedBackground = _colorTransform.RenderWithCamera(forSize, src, camera);

			_analizeTransform.RenderCamera (mappedBackground, camera);
			_analizeTransform.GetTarget ().GetData<SharpDX.Vector4> (this.MappedPixels, 0, 0, false);
		}

		static SharpDX.Point PixelCenter(double x, double y)
		{
			// Math.Round's default banker's rounding sends 2.5 to 2 and 3.5 to 4.
			return new SharpDX.Point ((int)Math.Round (x), (int)Math.Round (y));
		}

		SharpDX.Rectangle ColoredPixelArea (SharpDX.Point position)
		{
			// The window spans 17 columns centred on the point and 24 rows starting two above it,
			// clipped to the image, so a point at (3,0) covers columns 0–11 and rows 0–21.
			var part = new SharpDX.Rectangle () { X = position.X - 8, Y = position.Y - 2, Width = (8 * 2 + 1), Height = 12 * 2 };
			var bounds = SharpDX.Rectangle.Intersect (part, new SharpDX.Rectangle{ X = 0, Y = 0, Width = this.PrimaryCamera.Width, Height = this.PrimaryCamera.Height });
			return bounds;
		}

		static double DistanceFromDeptData (float depthData)
		{
            // Depth values are negative metres, so -1.5 becomes 1500, the same millimetre unit as
            // the default distances passed to the mappers.
            return -depthData * 1000.0;
		}

		System.Nullable<SharpDX.Vector3> ColorPointToDepthPoint (int i, double xbase, double yBase, float middlePixelValue)
		{
			var map = base.context.Scene.GetDepthToCameraSpaceTable (i);

			// Coordinates outside the inclusive range 0..Width-1 by 0..Height-1 of the table give
			// null instead of a lookup.
			if (xbase < 0 || xbase > map.Width - 1.0 || yBase < 0 || yBase > map.Height - 1.0)
			{
				return null;
			}

			var result = map.GetSpaceCoordinates (xbase, yBase, -middlePixelValue);
			return new SharpDX.Vector3 ((float)result.X, (float)result.Y, (float)result.Z);
		}

		protected override void OnStarted ()
		{
			base.OnStarted ();
			this._colorTransform.Dispose ();
			this._analizeTransform.Dispose ();
		}
    }
