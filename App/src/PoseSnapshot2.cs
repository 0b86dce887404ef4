/*
 * Captures a character's current pose for later per-camera use. The constructor keeps the root
 * translation, then for every bone not under a hand it stores the pose's local rotation and the
 * absolute position taken from `ToAbsolutePose`, packed into arrays with the hand bones removed.
 * It then builds one `PoseSample` per camera, each holding one `Vector2` slot per kept bone.
 * Getters hand out the internal arrays themselves, so callers fill the samples in place.
 */
using evveTix.CharacterAnimation;
using SharpDX;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.Diagnostics.DebuggerNonUserCode]
sealed class FlagNamesAttribute : Attribute
{
    readonly bool required = false;
    readonly string[] aliases;

    /// <summary>
    /// Wraps the single name in a one-element array, so `GetNames` returns an array with either
    /// constructor.
    /// </summary>
    public FlagNamesAttribute(bool required, string name)
    {
        this.required = required;
        this.aliases = new string[1] { name };
    }

    public FlagNamesAttribute(bool required, params string[] names)
    {
        this.required = required;
        this.aliases = names;
    }

    /// <summary>
    /// Returns the `required` flag given to the constructor.
    /// </summary>
    public bool GetEnabled()
    {
        return this.required;
    }

    public string[] GetNames()
    {
        return this.aliases;
    }
}


internal sealed class PoseSnapshot2
{
    readonly Vector3 bodyShift;
    readonly Quaternion[] boneRotations;
    readonly Vector3[] bonePositions;

    readonly PoseSample[] cameraBoneParams;

    public PoseSnapshot2(Character3D charModel, int cameras)
    {
        Pose3D refPose = charModel.CurrentPose;
        this.bodyShift = refPose.Translation;
        var rotations = refPose.Rotations;

        Matrix[] transform = charModel.ToAbsolutePose(refPose);
        // This count sizes both arrays, so the loop below must skip exactly the same bones. For
        // example, 20 bones with 5 under a hand give arrays of 15, and `j` ends at 15.
        int count = charModel.Bones.Count(bone => !BoneHierarchyExtensions.IsHandDescendant(bone));
        this.boneRotations = new Quaternion[count];
        this.bonePositions = new Vector3[count];
        int j = 0;
        // Runs over `rotations.Length` but indexes `Bones` and `transform` with the same `i`, so
        // all three must share bone order and length.
        for (int i = 0; i < rotations.Length; i++) {
            if (!BoneHierarchyExtensions.IsHandDescendant(charModel.Bones[i])) {
                this.GetRotations()[j] = rotations[i];
                // The position comes from the absolute matrix, while the rotation above stays the
                // pose's local one.
                this.GetBoneTranslations()[j] = transform[i].TranslationVector;
                j++;
            }
        }
        this.cameraBoneParams = new PoseSample[cameras];
        for (int c = 0; c < cameras; c++) {
            this.GetSamples()[c] =
                new PoseSample(this.GetBoneTranslations().Length);
        }
    }

    public Vector3 GetRootTranslation()
    {
        return this.bodyShift;
    }

    public Quaternion[] GetRotations()
    {
        return this.boneRotations;
    }

    public Vector3[] GetBoneTranslations()
    {
        return this.bonePositions;
    }

    public int GetSampleCount()
    {
        return this.GetSamples().Length;
    }

    public PoseSample[] GetSamples()
    {
        return this.cameraBoneParams;
    }


    public sealed class PoseSample
    {
        TimeSpan timeStamp;
        readonly Vector2[] boneProjections;

        public PoseSample(int bonesCount)
        {
            // The timestamp stays at `TimeSpan.MinValue` until `SetTimestamp` is called.
            this.SetTimestamp(TimeSpan.MinValue);
            this.boneProjections = new Vector2[bonesCount];
        }

        public TimeSpan GetTimestamp()
        {
            return this.timeStamp;
        }

        public void SetTimestamp(TimeSpan value)
        {
            this.timeStamp = value;
        }

        public Vector2[] GetValues()
        {
            return this.boneProjections;
        }
    }
}
