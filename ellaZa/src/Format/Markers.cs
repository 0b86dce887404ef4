using System;

namespace ellaZa.Format
{
    /// <summary>
    /// BinaryWriter writes these little-endian, so 0x483C lands in the file as bytes 0x3C, 0x48
    /// ("&lt;H"). Each end marker is its begin marker with the bytes swapped. Uppercase letters
    /// mark headers and lowercase letters mark tails. Existing files depend on these exact values.
    /// </summary>
    static class Markers
    {
        public const UInt32 FileBeginMarker = 0x56695069; // (in Bytes) 0x69, 0x50, 0x69, 0x56
        public const UInt32 FileEndMarker = 0x6F656469; // (in Bytes) 0x69, 0x64, 0x65, 0x6F ("ideo")

        public const UInt16 HeaderBeginMarker = 0x483C; // (in Bytes) 0x3C, 0x48 ("<H")
        public const UInt16 HeaderEndMarker = 0x3E48; // (in Bytes) 0x48, 0x3E ("H>")

        public const UInt16 TrackHeaderBeginMarker = 0x543C; // (in Bytes) 0x3C, 0x54 ("<T")
        public const UInt16 TrackHeaderEndMarker = 0x3E54; // (in Bytes) 0x54, 0x3E ("T>")

        public const UInt16 ItemHeaderBeginMarker = 0x493C; // (in Bytes) 0x3C, 0x49 ("<I")
        public const UInt16 ItemHeaderEndMarker = 0x3E49; // (in Bytes) 0x49, 0x3E ("I>")

        public const UInt16 TailBeginMarker = 0x683C; // (in Bytes) 0x3C, 0x68 ("<h")
        public const UInt16 TailEndMarker = 0x3E68; // (in Bytes) 0x68, 0x3E ("h>")

        public const UInt16 TrackTailBeginMarker = 0x743C; // (in Bytes) 0x3C, 0x74 ("<t")
        public const UInt16 TrackTailEndMarker = 0x3E74; // (in Bytes) 0x74, 0x3E ("t>")

        public const UInt16 ItemTailBeginMarker = 0x693C; // (in Bytes) 0x3C, 0x69 ("<i")
        public const UInt16 ItemTailEndMarker = 0x3E69; // (in Bytes) 0x69, 0x3E ("i>")

        public const UInt16 IndexTableBeginMarker = 0x763C; // (in Bytes) 0x3C, 0x76 ("<v")
        public const UInt16 IndexTableEndMarker = 0x3E76; // (in Bytes) 0x76, 0x3E ("v>")

        public const UInt16 IndexBlockBeginMarker = 0x623C; // (in Bytes) 0x3C, 0x62 ("<b")
        public const UInt16 IndexBlockEndMarker = 0x3E62; // (in Bytes) 0x62, 0x3E ("b>")
    }
}
