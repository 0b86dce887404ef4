namespace evveTix.CharacterAnimation.MotionTransfer
{
    /// <summary>
    /// One row of a motion transfer profile, pairing a source bone name with a target bone name and
    /// two weights.
    /// </summary>
    public sealed class MotionTransferProfileItem
    {
        string _sourceBone;
        string _targetBone;
        /// <summary>
        /// New items default to swing 1 and twist 0.
        /// </summary>
        float _swingWeight = 1;
        float _twistWeight;

        /// <summary>
        /// Gets or sets the name of the source bone.
        /// </summary>
        /// <value>
        /// The name of the source bone.
        /// </value>
        public string SourceBone { get => _sourceBone; set => _sourceBone = value; }
        /// <summary>
        /// Gets or sets the name of the target bone.
        /// </summary>
        /// <value>
        /// The name of the target bone.
        /// </value>
        public string TargetBone { get => _targetBone; set => _targetBone = value; }
        /// <summary>
        /// Gets or sets the swing weight.
        /// </summary>
        /// <value>
        /// The swing weight.
        /// </value>
        public float SwingWeight { get => _swingWeight; set => _swingWeight = value; }
        /// <summary>
        /// Gets or sets the twist weight.
        /// </summary>
        /// <value>
        /// The twist weight.
        /// </value>
        public float TwistWeight { get => _twistWeight; set => _twistWeight = value; }
    }
}
