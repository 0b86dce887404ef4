using System.IO;
using System.Collections.Generic;
using cytaRia;

namespace ellaZa.Format
{
    /// <summary>
    /// Various extensions used primarily for description of file format structure and its binary IO.
    /// </summary>
    internal static class ElementExtensions
    {
        /// <summary>
        /// Write number of elements.
        /// </summary>
        public static void WriteElements<T>(this IList<T> list, BinaryWriter writer)
            where T: IElement
        {
            // Count goes before the elements so ReadElements knows how many to build.
            writer.Write(list.Count);
            foreach (var element in list)
                element.Write(writer);
        }

        /// <summary>
        /// Read number of elements and fill the list with them.
        /// </summary>
        public static void ReadElements<T>(this IList<T> list, BinaryReader reader)
            where T : IElement, new()
        {
            int count = reader.ReadInt32();
            // A negative count is rejected before the list is cleared, so the list is left
            // unchanged.
            if (count < 0)
                throw new FileFormatException();
            // Existing contents are replaced, not appended to.
            list.Clear();
            for (int i = 0; i < count; ++i) {
                var element = new T();
                element.Read(reader);
                list.Add(element);
            }
        }

        /// <summary>
        /// Serializes to stream.
        /// </summary>
        public static void WriteToStream(this IElement element, Stream stream)
        {
            // The wrapper keeps disposal of the writer from closing the caller's stream; Flush
            // pushes buffered bytes before the writer goes.
            using (var writer = new BinaryWriter(new NonClosingStreamWrapper(stream))) {
                element.Write(writer);
                writer.Flush();
            }
        }

        /// <summary>
        /// Deserializes from stream.
        /// </summary>
        public static void ReadFromStream(this IElement element, Stream stream)
        {
            // The stream stays open after the read, and its position is left after the element.
            using (var reader = new BinaryReader(new NonClosingStreamWrapper(stream)))
                element.Read(reader);
        }

        /// <summary>
        /// Performs 'deep' equality comparison of elements in two lists.
        /// </summary>
        public static bool ElementEquals<T>(this IList<T> left, IList<T> right)
            where T: IElement
        {
            // A null list equals an empty list, so optional lists compare equal whether absent or
            // blank.
            if (left == null || right == null)
                return (left == null || left.Count==0) && (right == null || right.Count == 0);
            if (left.Count != right.Count)
                return false;
            for (int i = 0; i < left.Count; i++) {
                // Elements use their own Equals overrides.
                if (!left[i].Equals(right[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Obtains 'extended' hash code of the list (enumerable) of elements.
        /// The point is that it treats null or default collection
        /// in the same way as blank one (consistent with ElementEquals above).
        /// </summary>
        public static int GetElementHashCode<T>(this IList<T> left)
            where T: IElement
        {
            if (left == null)
                return 0;
            int hashCode = 0;
            foreach (var element in left)
                hashCode ^= element.GetHashCode();
            return hashCode;
        }
    }
}
