using System;
using System.Collections.Generic;
using evveTix.CharacterAnimation;

public static class BoneMassMapping
{
    private static Dictionary<string, BoneMapping> boneMappings;
    private static Dictionary<BoneCategory, MassParams> massParams;
    static BoneMassMapping()
    {
        Dictionary<string, BoneMapping> dictionary = new Dictionary<string, BoneMapping>();
        dictionary.Add(BoneNames.LookupKey14, new BoneMapping(BoneCategory.Hand, 1));
        dictionary.Add(BoneNames.LookupKey10, new BoneMapping(BoneCategory.Hand));
        dictionary.Add(BoneNames.LookupKey13, new BoneMapping(BoneCategory.Forearm));
        dictionary.Add(BoneNames.LookupKey09, new BoneMapping(BoneCategory.Forearm));
        dictionary.Add(BoneNames.LookupKey12, new BoneMapping(BoneCategory.UpperArm));
        dictionary.Add(BoneNames.LookupKey08, new BoneMapping(BoneCategory.UpperArm));
        dictionary.Add(BoneNames.LookupKey21, new BoneMapping(BoneCategory.Foot));
        dictionary.Add(BoneNames.LookupKey17, new BoneMapping(BoneCategory.Foot));
        dictionary.Add(BoneNames.LookupKey20, new BoneMapping(BoneCategory.Shank));
        dictionary.Add(BoneNames.LookupKey16, new BoneMapping(BoneCategory.Shank));
        dictionary.Add(BoneNames.LookupKey19, new BoneMapping(BoneCategory.Thigh));
        dictionary.Add(BoneNames.LookupKey15, new BoneMapping(BoneCategory.Thigh));
        dictionary.Add(BoneNames.LookupKey06, new BoneMapping(BoneCategory.HeadNeck));
        // The torso segments ignore the bone direction and always use the same fixed rotation,
        // with scale 1 instead of the default 0.8 and a small offset along Z.
        dictionary.Add(BoneNames.LookupKey04, new BoneMapping(BoneCategory.Thorax, 1.0f, new SharpDX.Vector3(0f, 0f, 0.040656637f), (SharpDX.Vector3 axis) => VectorAngles.RotationMatrixBetween(SharpDX.Vector3.UnitY, SharpDX.Vector3.UnitX), 0));
        dictionary.Add(BoneNames.LookupKey03, new BoneMapping(BoneCategory.Abdomen, 1.0f, new SharpDX.Vector3(0f, 0f, 0.04578522f), (SharpDX.Vector3 axis) => VectorAngles.RotationMatrixBetween(SharpDX.Vector3.UnitY, SharpDX.Vector3.UnitX), 0));
        dictionary.Add(BoneNames.LookupKey01, new BoneMapping(BoneCategory.Pelvis, 1.0f, new SharpDX.Vector3(0f, 0f, 0.016672753f), (SharpDX.Vector3 axis) => VectorAngles.RotationMatrixBetween(SharpDX.Vector3.UnitY, SharpDX.Vector3.UnitX), 0));
        boneMappings = dictionary;
        Dictionary<BoneCategory, MassParams> dictionary2 = new Dictionary<BoneCategory, MassParams>();
        // Mass values are fractions of total body mass, not kilograms, so the mass object gets a
        // relative mass.
        dictionary2.Add(BoneCategory.Hand, new MassParams(BoneCategory.Hand, 0.006f, 0.506f));
        dictionary2.Add(BoneCategory.Forearm, new MassParams(BoneCategory.Forearm, 0.016f, 0.43f));
        dictionary2.Add(BoneCategory.UpperArm, new MassParams(BoneCategory.UpperArm, 0.028f, 0.436f));
        dictionary2.Add(BoneCategory.Foot, new MassParams(BoneCategory.Foot, 0.0145f, 0.5f));
        dictionary2.Add(BoneCategory.Shank, new MassParams(BoneCategory.Shank, 0.0465f, 0.433f));
        dictionary2.Add(BoneCategory.Thigh, new MassParams(BoneCategory.Thigh, 0.1f, 0.433f));
        dictionary2.Add(BoneCategory.HeadNeck, new MassParams(BoneCategory.HeadNeck, 0.081f, 0.35f));
        dictionary2.Add(BoneCategory.Thorax, new MassParams(BoneCategory.Thorax, 0.216f, 0.689646626f));
        dictionary2.Add(BoneCategory.Abdomen, new MassParams(BoneCategory.Abdomen, 0.139f, 0.585650742f));
        dictionary2.Add(BoneCategory.Pelvis, new MassParams(BoneCategory.Pelvis, 0.142f, 0.614224017f));
        massParams = dictionary2;
    }
    public static MassObject CreateMassObject(Bone3D bone)
    {
        // Leaf bones get no mass object, because size and placement are both derived from a
        // child's offset.
        if (bone.Children.Count <= 0)
        {
            return null;
        }
        // Bones without a mapping return null rather than throwing, so callers must handle null
        // for both leaves and unmapped bones.
        if (!boneMappings.ContainsKey(bone.Name))
        {
            return null;
        }
        BoneMapping mapping = boneMappings[bone.Name];
        BoneCategory key = mapping.Category;
        // ChildIndex must be a valid index into Children; the Count check above only guarantees
        // index 0, so a mapping with ChildIndex 1 throws if the bone has a single child.
        Bone3D child = bone.Children[mapping.ChildIndex];
        // Every category used in boneMappings must have an entry in massParams, or this indexer
        // throws KeyNotFoundException.
        MassParams parameters = massParams[key];
        MassObject massObject = new MassObject();
        massObject.Transform = mapping.TransformFunc(child.Offset);
        // The translation set here replaces the one produced by TransformFunc, so the rotation
        // comes from the mapping and the position from the category's TranslationScale along the
        // child offset plus the mapping's fixed Offset.
        massObject.Transform.TranslationVector = child.Offset * parameters.TranslationScale + mapping.Offset;
        massObject.Mass = parameters.Mass;
        float length = child.Offset.Length() * mapping.Scale;
        // Thickness grows with mass per unit length. Example: Thigh mass 0.1 with a 0.4 child
        // offset gives length 0.32 and thickness 0.1 * sqrt(0.3125), about 0.056. A zero-length
        // child offset divides by zero and yields infinity.
        float thickness = 0.1f * (float)Math.Sqrt(massObject.Mass / length);
        massObject.Size = new SharpDX.Vector3(length, thickness, thickness);
        return massObject;
    }
    private enum BoneCategory
    {
        Hand = 0,
        Forearm = 2,
        UpperArm = 3,
        Foot = 4,
        Shank = 5,
        Thigh = 6,
        HeadNeck = 7,
        Thorax = 8,
        Abdomen = 9,
        Pelvis = 10
    }
    private struct MassParams
    {
        public BoneCategory Category;
        public float Mass;
        public float TranslationScale;
        public MassParams(BoneCategory category, float mass, float translationScale)
        {
            Category = category;
            Mass = mass;
            TranslationScale = translationScale;
        }
    }
    private sealed class BoneMapping
    {
        public BoneCategory Category;
        public float Scale;
        public SharpDX.Vector3 Offset;
        public int ChildIndex;
        public MatrixTransform TransformFunc;
        public BoneMapping(BoneCategory category, int childIndex = 0)
        {
            Category = category;
            // Non-torso limb segments are shortened to 80% of the child offset length.
            Scale = 0.8f;
            Offset = SharpDX.Vector3.Zero;
            ChildIndex = childIndex;
            // Rotates the box's X axis onto the bone direction, matching Size, where length is the
            // X extent.
            TransformFunc = (SharpDX.Vector3 direction) => VectorAngles.RotationMatrixBetween(new SharpDX.Vector3(1f, 0f, 0f), direction);
        }
        public BoneMapping(BoneCategory category, float scale, SharpDX.Vector3 offset, MatrixTransform transformFunc, int childIndex = 0)
        {
            Category = category;
            Scale = scale;
            Offset = offset;
            TransformFunc = transformFunc;
            ChildIndex = childIndex;
        }
    }
    private delegate SharpDX.Matrix MatrixTransform(SharpDX.Vector3 value);
}
