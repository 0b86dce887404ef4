/*
 * Reads a length-prefixed list of attributes from a DmxReader2: a 32-bit count followed by that
 * many attributes, read one after another. The array overload reads several such lists back to
 * back from the same reader.
 */
using System.Collections.Generic;
using System.IO;

public sealed class ItemList
{
    public int Count;
    public DmxAttribute[] Items;

    public static ItemList Read(DmxReader2 reader)
    {
        ItemList list = new ItemList();
        list.Count = reader.Reader.ReadInt32();
        // A negative count is rejected before any attribute is read. A count of zero gives an
        // empty Items array.
        if (list.Count < 0)
        {
            throw new InvalidDataException("Item count is negative.");
        }
        List<DmxAttribute> items = new List<DmxAttribute>();
        for (int i = 0; i < list.Count; i++)
        {
            items.Add(DmxAttribute.ReadAttribute(reader));
        }
        list.Items = items.ToArray();
        return list;
    }

    public static ItemList[] Read(DmxReader2 reader, int count)
    {
        ItemList[] lists = new ItemList[count];
        for (int i = 0; i < count; i++)
        {
            lists[i] = Read(reader);
        }
        return lists;
    }
}
