/*
 * Writes and reads lists of ISerializable2 items as an Int32 count followed by each item's own
 * data, and compares or hashes lists by content. ReadAll must read exactly the layout WriteAll
 * produces.
 */
using System.Collections.Generic;
using System.IO;

internal static class BinarySerializationExtensions
{
    public static void WriteAll<T>(this IList<T> list, BinaryWriter writer) where T : ISerializable2
    {
        writer.Write(list.Count);

        foreach (var item in list)
            item.Write(writer);
    }

    public static void ReadAll<T>(this IList<T> list, BinaryReader reader) where T : ISerializable2, new()
    {
        int count = reader.ReadInt32();
        // A negative count is rejected before Clear, so the target list keeps its old items on
        // this failure.
        if (count < 0)
            throw new NullDataException();

        list.Clear();
        for (int i = 0; i < count; i++)
        {
            // Each item is created with its parameterless constructor and then fills itself from
            // the reader.
            var value = new T();
            value.Read(reader);
            list.Add(value);
        }
    }

    public static bool ContentEquals<T>(this IList<T> list, IList<T> otherList) where T : ISerializable2
    {
        // Null counts as empty: null against an empty list gives true, null against one item gives
        // false.
        if (list == null || otherList == null)
            return (list == null || list.Count == 0) && (otherList == null || otherList.Count == 0);

        if (list.Count != otherList.Count)
            return false;

        for (int i = 0; i < list.Count; i++)
            if (!list[i].Equals(otherList[i]))
                return false;

        return true;
    }

    public static int GetContentHash<T>(this IList<T> list) where T : ISerializable2
    {
        if (list == null)
            return 0;

        int hashCode = 0;
        // XOR ignores order, so [a,b] and [b,a] hash alike, while ContentEquals is order
        // sensitive; equal lists therefore still hash equal.
        foreach (var item in list)
            hashCode ^= item.GetHashCode();

        return hashCode;
    }
}
