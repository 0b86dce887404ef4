using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>
/// COLLADA's source element: an id and the array it holds (names, joint references or floats),
/// which inputs and skins find by "#id". Only the element names that the source holds are read
/// and written (the source element, its id and the name array); the float and reference arrays'
/// element names are hidden strings that no file holds, so those arrays are kept in memory only.
/// </summary>
internal sealed class BoneInfo : XmlSerializable
{
    private string id;
    private NamedStringList nameArray;
    private StringListElement stringList;
    private NamedFloatList floatArray;

    public BoneInfo()
    {
    }

    public BoneInfo(XmlReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));
        ExpectElement(reader, ResourceStrings4.GetString(-194548740));
        SetId(ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549043), false));
        ReadElements(reader, new Dictionary<string, Action>
        {
            { ResourceStrings4.GetString(-194543796), () => SetNameArray(new NamedStringList(reader)) }
        });
    }

    /// <summary>
    /// The source that url ("#" and an id) names; throws when none has that id.
    /// </summary>
    public static BoneInfo Load2(IList<BoneInfo> sources, string url)
    {
        return sources.First(source => ResourceStrings4.GetString(-194566019) + source.GetId() == url);
    }

    public string GetId() => id;

    public void SetId(string value) => id = value;

    public NamedStringList GetNameList() => nameArray;

    public void SetNameArray(NamedStringList value) => nameArray = value;

    public StringListElement GetStringList() => stringList;

    public NamedFloatList GetFloatArray() => floatArray;

    public void SetFloatArray(NamedFloatList value) => floatArray = value;

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException(nameof(writer));
        writer.WriteStartElement(ResourceStrings4.GetString(-194548740));
        WriteAttribute(writer, ResourceStrings4.GetString(-194549043), GetId());
        WriteXmlObject(writer, nameArray);
        writer.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        BoneInfo other = obj as BoneInfo;
        return other != null && other.GetId() == GetId() && Equals(other.nameArray, nameArray) && Equals(other.stringList, stringList)
            && (other.floatArray == null ? floatArray == null : floatArray != null && other.floatArray.SequenceEqual(floatArray));
    }

    public override int GetHashCode() => (GetId() ?? string.Empty).GetHashCode();

    private SequenceList accessor;

    /// <summary>
    /// How the array is read: entries per key, the stride and the parameters. Kept in memory
    /// like the float array.
    /// </summary>
    public SequenceList GetAccessor() => accessor;

    public void SetAccessor(SequenceList value) => accessor = value;
}
