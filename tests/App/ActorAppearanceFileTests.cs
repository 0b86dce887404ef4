using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// An actor's appearance saved to a file and loaded back (ActorProperties.Save and
    /// Load go through these two calls).
    /// </summary>
    public class ActorAppearanceFileTests
    {
        [Fact]
        public void AppearanceFileReadsBackEqual()
        {
            var appearance = new ActorAppearance
            {
                Gender = Gender.Female,
                Height = 1.7f,
                Weight = 60f,
                HeadSizeScale = 1.1f,
                FeetSizeScale = 0.9f,
                ShirtColor = Color.Red,
                ShoeSolesColor = Color.Blue,
                ClothingModel = ClothingModel.TShirt,
                ShortSleeveLength = 0.3f,
            };
            var stream = new MemoryStream();
            appearance.SaveToStream(stream);
            stream.Position = 0;

            Assert.Equal(appearance, ActorAppearance.CreateFromStream(stream));
        }

        [Fact]
        public void AppearanceFileHoldingAnotherTypeIsRefused()
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new Version(1, 2));
            stream.Position = 0;

            Assert.Throws<SerializationException>(() => ActorAppearance.CreateFromStream(stream));
        }
    }
}
