using System;

namespace brideRo
{
    /// <summary>
    /// Identifies a pose model (a joint set); compared by name.
    /// </summary>
    public struct PoseModelId : IEquatable<PoseModelId>
    {
        public PoseModelId(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Equals(PoseModelId other) => string.Equals(Name, other.Name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is PoseModelId other && Equals(other);

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        public override string ToString() => Name;

        public static bool operator ==(PoseModelId left, PoseModelId right) => left.Equals(right);

        public static bool operator !=(PoseModelId left, PoseModelId right) => !left.Equals(right);
    }

    public static class PoseModelIds
    {
        public static readonly PoseModelId BodyNvar34 = new PoseModelId(nameof(BodyNvar34));
        public static readonly PoseModelId Kinect2 = new PoseModelId(nameof(Kinect2));
        public static readonly PoseModelId MocapCharacter = new PoseModelId(nameof(MocapCharacter));
    }

    public static class PoseModels
    {
        public static readonly PoseModel BodyNvar34 = PoseModel.BodyNvar34.Create();
        public static readonly PoseModel Kinect2 = PoseModel.Kinect2.Create();
        public static readonly PoseModel MocapCharacter = PoseModel.MocapCharacter.Create();
    }
}
