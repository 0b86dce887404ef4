namespace evveTix.Biomech
{
    /// <summary>
    /// The header text, date format and column/field names that the bone data exporters (text and
    /// MAT) write.
    /// </summary>
    public static class Constants
    {
        public static class Profile
        {
            public const string Header = "Bone data, platform ";
        }

        public static class DataTableFormats
        {
            public const string DateTimeWithSeconds = "yyyy-MM-dd HH:mm:ss";
        }

        public static class Segmentation
        {
            public const string TimingColumn = "Frame";

            public const string RotationX = "RotationX";

            public const string RotationY = "RotationY";

            public const string RotationZ = "RotationZ";
        }
    }
}
