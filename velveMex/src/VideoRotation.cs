namespace velveMex
{
    /// <summary>
    /// Denotes the rotation angle of a source video.
    /// </summary>
    public enum VideoRotation
    {
        /// <summary>
        /// The video is not rotated.
        /// </summary>
        None = 0,

        /// <summary>
        /// The video is rotated 90 degrees clockwise.
        /// </summary>
        Clockwise = 90,

        /// <summary>
        /// The video is rotated 90 degrees counter-clockwise.
        /// </summary>
        CounterClockwise = 270,

        /// <summary>
        /// The video is upside down.
        /// </summary>
        UpsideDown = 180,
    }
}
