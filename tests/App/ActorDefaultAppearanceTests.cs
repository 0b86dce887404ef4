using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The default colours of further actors (ActorProperties.GetDefaultAppearance), which the
    /// session compares with ColorsAreEqualTo to ask whether any actor still wears its defaults.
    /// </summary>
    public class ActorDefaultAppearanceTests
    {
        [Fact]
        public void SecondActorGetsRotatedColoursWithArmsFollowingTheLongSleeveShirt()
        {
            var first = new ActorAppearance
            {
                ClothingModel = ClothingModel.LongSleeveShirt,
                ShirtColor = new Color(200, 10, 20, 255),
                ArmsColor = new Color(5, 6, 7, 255),
                PantsColor = new Color(30, 40, 50, 255),
            };

            var second = ActorProperties.GetDefaultAppearance(first, 1);

            Assert.Equal(new Color(10, 200, 20, 255).ToColor3(), second.ShirtColor.ToColor3());
            Assert.Equal(new Color(10, 200, 20, 255).ToColor3(), second.ArmsColor.ToColor3());
            Assert.Equal(new Color(40, 30, 50, 255).ToColor3(), second.PantsColor.ToColor3());
            Assert.Equal(new Color(5, 6, 7, 255), first.ArmsColor);

            var actor = second.Clone();
            Assert.True(actor.ColorsAreEqualTo(ActorProperties.GetDefaultAppearance(first, 1)));
            actor.PantsColor = Color.White;
            Assert.False(actor.ColorsAreEqualTo(ActorProperties.GetDefaultAppearance(first, 1)));
        }

        [Fact]
        public void SecondActorsArmsStillMatchTheUnrotatedHandsUnderATShirt()
        {
            var first = new ActorAppearance
            {
                ClothingModel = ClothingModel.TShirt,
                HandsColor = new Color(200, 150, 100, 255),
                ArmsColor = new Color(200, 150, 100, 255),
            };

            var second = ActorProperties.GetDefaultAppearance(first, 1);

            Assert.Equal(second.HandsColor, second.ArmsColor);
        }
    }
}
