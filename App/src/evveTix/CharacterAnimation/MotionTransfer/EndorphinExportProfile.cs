/*
 * Loads a skeleton from an embedded neutral-pose model file with no graphics device and returns
 * its rig; the cast selects which LoadModel overload receives the null.
 */
namespace evveTix.CharacterAnimation.MotionTransfer
{
    public class EndorphinExportProfile : CharacterBoneMapBuilder
    {
        static Skeleton CreateEndorphinCharacter()
        {
            var loader = new SkeletonStreamLoader();
            loader.LoadModel(EmbeddedResourceLoader.OpenStream("Resources/skeletons/neutral_pose/Endorphin.FBX"), (SharpDX.Toolkit.Graphics.GraphicsDevice)null);
            return loader.GetRig();
        }
    }
}
