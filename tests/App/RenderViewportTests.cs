using System;
using System.Reflection;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using SharpDX;
using Xunit;
using zalleLixSkeletonModels.Kinect2;
using JointCalibration = evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration;

namespace Tests.App
{
    public class RenderViewportTests
    {
        // Scene2.Initialize takes the viewport from the device's presenter; the same setter is
        // used here without a device.
        private static T NewScene<T>(T scene, float width, float height) where T : Scene2
        {
            scene.DefaultCamera = Scene2.CreateDefaultCamera();
            scene.View = scene.DefaultCamera.View;
            typeof(Scene2).GetProperty("DefaultViewport").SetValue(scene, new ViewportF(0, 0, width, height));
            return scene;
        }

        // A point on the camera's view axis turned by the given angles (degrees) up and right.
        private static Vector3 PointAt(Camera camera, float up, float right)
        {
            var forward = Vector3.Normalize(camera.Target - camera.Position);
            var side = Vector3.Normalize(Vector3.Cross(forward, Vector3.UnitY));
            var top = Vector3.Cross(side, forward);
            var dir = forward + top * (float)Math.Tan(MathUtil.DegreesToRadians(up)) + side * (float)Math.Tan(MathUtil.DegreesToRadians(right));
            return camera.Position + 2f * dir;
        }

        [Fact]
        public void WideViewport_KeepsTheVerticalFieldOfView_TallOneTheHorizontal()
        {
            var wide = NewScene(new Scene2(), 1600, 600);
            var camera = wide.DefaultCamera;

            var top = wide.Project(PointAt(camera, camera.VerticalFieldOfViewInDegrees / 2, 0));
            Assert.Equal(800f, top.X, 2);
            Assert.Equal(0f, top.Y, 2);

            var tall = NewScene(new Scene2(), 600, 1600);
            var right = tall.Project(PointAt(camera, 0, camera.HorizontalFieldOfViewInDegrees / 2));
            Assert.Equal(600f, right.X, 2);
            Assert.Equal(800f, right.Y, 2);
        }

        private sealed class FixedSource : RotationDragger.IRotationSource
        {
            public Vector3 Pivot;
            public Quaternion GetBaseRotation() { return Quaternion.Identity; }
            public Quaternion GetParentRotation() { return Quaternion.Identity; }
            public Vector3 GetPivotPosition() { return Pivot; }
        }

        [Theory]
        [InlineData(1f)]
        [InlineData(-1f)]
        public void DraggingARingAQuarterTurnOnScreen_TurnsTheSameWayInTheScene(float axisSign)
        {
            var scene = NewScene(new Scene2(), 800, 600);
            var source = new FixedSource { Pivot = scene.DefaultCamera.Target };
            var centre = scene.Project(source.Pivot);
            var dragger = new RotationDragger(scene);

            // From right of the pivot to above it: a counter-clockwise quarter turn as seen by the
            // camera, which looks along -Z; the ring's axis may point either way.
            dragger.BeginDrag(source, axisSign * Vector3.UnitZ, new Vector2(centre.X + 100, centre.Y));
            var rotation = dragger.UpdateRotation(new Vector2(centre.X, centre.Y - 100));

            Assert.True(Vector3.Distance(Vector3.UnitY, Vector3.Transform(Vector3.UnitX, rotation)) < 1e-4f);

            dragger.ClearDrag();
            Assert.Equal(Quaternion.Identity, dragger.UpdateRotation(new Vector2(0, 0)));
        }

        private sealed class ViewStub : ISceneView
        {
            public CharacterViewport Scene { get; set; }
            public void End() { }
            public void Close() { }
            public void Resize(int width, int height) { }
            public bool IsActive() { return false; }
            public void SetVisible(bool visible) { }
            public void Attach(CursorKind cursor) { }
            public bool HitTest(Vector2 point) { return true; }
        }

        private static OverlayRules RightButton(Vector2 position)
        {
            return new OverlayRules(false, true, false, 0, 0, position, false, false, false);
        }

        [Fact]
        public void RightDragOrbitsTheCameraAroundItsTarget()
        {
            var scene = NewScene(new CharacterViewport(), 800, 600);
            var target = scene.DefaultCamera.Target;
            var distance = Vector3.Distance(scene.DefaultCamera.Position, target);
            var tool = new CameraController();
            tool.AttachDocument(new ViewStub { Scene = scene });

            var centre = new Vector2(400, 300);
            Assert.True(tool.CanAcceptItem(RightButton(centre)));
            tool.RemoveItem(RightButton(centre + new Vector2(100, 0)));
            tool.AddItem(RightButton(centre + new Vector2(100, 0)));

            // The camera has moved and still faces the target, at the screen centre and the same
            // distance.
            var eye = Matrix.Invert(scene.View).TranslationVector;
            Assert.True(Vector3.Distance(eye, scene.DefaultCamera.Position) > 0.1f);
            Assert.Equal(distance, Vector3.Distance(eye, target), 3);
            var projected = scene.Project(target);
            Assert.Equal(400f, projected.X, 1);
            Assert.Equal(300f, projected.Y, 1);
            Assert.InRange(projected.Z, 0f, 1f);
        }

        // The depth overlay given a background and a depth image but no colour image, with hidden
        // background and the coloured point cloud on: the cloud is sized to the background.
        [Fact]
        public void DepthOverlayWithoutColourImage_SizesTheColouredCloudToTheBackground()
        {
            var device = SharpDX.Toolkit.Graphics.GraphicsDevice.New(null);
            var content = new SharpDX.Toolkit.Content.ContentManager(new RenderMeshTests.DeviceService(device));
            content.Resolvers.Add(new RenderMeshTests.EmptyAsset());
            var scene = new Scene2();
            typeof(Scene2).GetProperty("Content").SetValue(scene, content);
            typeof(Scene2).GetProperty("GraphicsDevice").SetValue(scene, device);
            var overlay = new TextureOverlayRenderer();
            overlay.ApplyDefaults(scene);
            overlay.SetDepthEnabled(true);
            overlay.SetBlendEnabled(true);
            var background = SharpDX.Toolkit.Graphics.Texture2D.New(device, 4, 2, PixelFormats2.Rgba32Float);
            var depth = SharpDX.Toolkit.Graphics.Texture2D.New(device, 4, 2, PixelFormats2.Rgba8Unorm);

            overlay.SetSources(null, background, new Camera { ResolutionWidth = 4, ResolutionHeight = 2 }, depth, null, null);

            var cloud = (ColorizedDepthEffect)typeof(TextureOverlayRenderer).GetField("_colorizedDepthEffect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(overlay);
            Assert.Equal(4, cloud.GetWidth());
            Assert.Equal(2, cloud.GetHeight());
        }

        // The fused skeleton overlay with one sensor shown: the calibration body was seen only by
        // the other sensor, yet its fused joints are drawn.
        [Fact]
        public void FusedOverlay_DrawsABodySeenOnlyByAnotherSensor()
        {
            var project = new MotionProject(new evveTix.MotionCapture.Persistence.ProjectHeader());
            project.SetCameras(new System.Collections.Generic.List<Camera> { new Camera(), new Camera { Position = new Vector3(2, 0, 0) } });
            project.FramesCount = 1;
            var frame = new CalibrationFrame(2);
            var statuses = new zalleLixSkeletonModels.TrackingStatus[25];
            var body = new K2SkeletonBody(statuses, new zalleLixMath.Vector3d[25], new zalleLixMath.Quaternion[25]);
            frame.KinectSkeletons = new[] { new K2SkeletonFrame(new K2SkeletonBody[0]), new K2SkeletonFrame(new[] { body }) };
            frame.KinectSkeletonBodyIds = new[] { new int[0], new[] { 1 } };
            var fused = new CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration();
            for (int joint = 0; joint < 25; joint++)
                fused.Joints[joint] = new JointCalibration { IsCameraRelative = true, IsReliable = true, TrackingStates = new JointCalibration.JointTrackingState[2] };
            frame.KinectSkeletonCalibrationResult = new CalibrationFrame.SkeletonCalibrationResultData();
            frame.KinectSkeletonCalibrationResult.Bodies[1] = fused;
            project.SetCalibrationFrames(new[] { frame });
            var overlay = new SkeletonOverlayRenderer { Project = project };

            typeof(SkeletonOverlayRenderer).GetMethod("SetupInstanceData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(overlay, new object[] { null, true });

            Assert.Equal(25, (int)typeof(SkeletonOverlayRenderer).GetField("_InstanceCount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(overlay));
        }
    }
}
