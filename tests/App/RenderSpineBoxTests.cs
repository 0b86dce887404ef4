using evveTix.Optics;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The overlay box drawn around a tracked character in a camera image.
    /// </summary>
    public class RenderSpineBoxTests
    {
        [Fact]
        public void SpineBox_IsASquareAroundTheMiddleSpine_ThatGrowsAsTheCameraComesCloser()
        {
            var character = AnimCharacterModelTests.Body();
            var camera = new Camera { ResolutionWidth = 640, ResolutionHeight = 480, FieldOfViewInDegrees = 70f };
            camera.Target = new Vector3(0f, 1.3f, 0f);
            camera.Position = new Vector3(0f, 1.3f, 4f);

            FloatRectangle far = ComputeSpineBounds.ComputeSpineBox(character, character.CurrentPose, camera);
            Vector3 spine = camera.Project(character.MiddleSpine.GetAbsoluteTransform(character.CurrentPose).TranslationVector);

            Assert.Equal(far.Width, far.Height);
            Assert.True(far.Width > 0);
            Assert.Equal(spine.X, far.X + far.Width / 2, 3);
            Assert.Equal(spine.Y, far.Y + far.Height / 2, 3);

            camera.Position = new Vector3(0f, 1.3f, 2f);
            FloatRectangle near = ComputeSpineBounds.ComputeSpineBox(character, character.CurrentPose, camera);
            Assert.True(near.Width > 1.5f * far.Width);
        }
    }
}
