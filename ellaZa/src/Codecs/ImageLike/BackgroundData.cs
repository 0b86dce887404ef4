namespace ellaZa.Codecs.ImageLike
{
    /// <summary> Represents background for any image format. </summary>
    public struct BackgroundData
    {
		/// <summary> Mean frame. </summary>
        public byte[] Mean;
		
		/// <summary> Frame with maximum values for each pixel. </summary>
        public byte[] Max;

        /// <summary>
        /// Chains to the default constructor so all fields are assigned before use, as structs
        /// require.
        /// </summary>
        public BackgroundData(byte[] mean, byte[] max)
            : this()
        {
            // Arrays are stored by reference, not copied.
            this.Mean = mean;
            this.Max = max;
        }

        /// <summary> Creates a background with zero-filled Mean and Max frames of the given size. </summary>
        public BackgroundData(int sizeInBytes)
            : this(new byte[sizeInBytes], new byte[sizeInBytes])
        {
        }
    }
}
