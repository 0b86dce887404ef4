using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// List of integer values stored in xml
/// </summary>
internal sealed class IntegerListSetting : XmlSerializable
{
    /// <summary> Stored values </summary>
    public readonly IList<int> Values;

    /// <summary>
    /// Initializes a new instance of the IntegerListSetting class.
    /// </summary>
    public IntegerListSetting()
    {
        Values = new List<int>();
    }

    /// <summary>
    /// Initializes a new instance of the IntegerListSetting class.
    /// </summary>
    /// <param name="r">XmlReader positioned on start node</param>
    /// <param name="formatId">Xml file format</param>
    public IntegerListSetting(XmlReader r, int formatId)
    {
        if (r == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545076));
        }
        ExpectElement(r, ResourceStrings4.GetString(-194545156));
        string[] array = ReadStringArray(r, formatId);
        Values = new List<int>(array.Length);
        foreach (string s in array)
        {
            Values.Add(ParseInt(s.Trim()));
        }
    }

    /// <summary>
    /// Saves object state into the xml writer.
    /// </summary>
    /// <param name="w">Xml writer.</param>
    public override void WriteXml(XmlWriter w)
    {
        if (w == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545081));
        }
        w.WriteStartElement(ResourceStrings4.GetString(-194545156));
        for (int i = 0; i < Values.Count; i++)
        {
            w.WriteString(Values[i].ToString(CultureInfo.InvariantCulture.NumberFormat));
            w.WriteString(ResourceStrings4.GetString(-194553258));
        }
        w.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        IntegerListSetting integerListSetting = obj as IntegerListSetting;
        if (ReferenceEquals(integerListSetting, null))
        {
            return false;
        }
        return SequenceEqual(integerListSetting.Values, Values);
    }

    public override int GetHashCode()
    {
        return SequenceHashCode(Values);
    }

    public static bool operator ==(IntegerListSetting left, IntegerListSetting right)
    {
        if (ReferenceEquals(left, null))
        {
            return ReferenceEquals(right, null);
        }
        return left.Equals(right);
    }

    public static bool operator !=(IntegerListSetting left, IntegerListSetting right)
    {
        return !(left == right);
    }
}
/// <summary>
/// Named section with a key and nested settings
/// </summary>
internal sealed class ConfigSection : XmlSerializable
{
    /// <summary> Section key </summary>
    private string _environmentMapPath;

    /// <summary> Section name </summary>
    private string _name;

    /// <summary> Nested settings </summary>
    private TextElement _interpretationOptions;

    public SharpDX.Toolkit.Graphics.Texture2D Texture;

    /// <summary>
    /// Initializes a new instance of the ConfigSection class.
    /// </summary>
    /// <param name="r">XmlReader positioned on start node</param>
    public ConfigSection(XmlReader r)
    {
        Dictionary<string, Action> dictionary = new Dictionary<string, Action>
        {
            {
                ResourceStrings4.GetString(-194551226),
                delegate
                {
                    SetSettings(new TextElement(r));
                }
            }
        };
        if (r == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194551221));
        }
        ExpectElement(r, ResourceStrings4.GetString(-194551501));
        SetKey(ReadOptionalAttribute(r, ResourceStrings4.GetString(-194549043), false));
        Name = ReadOptionalAttribute(r, ResourceStrings4.GetString(-194549184), false);
        ReadElements(r, dictionary);
        r.Skip();
    }

    public string GetKey()
    {
        return _environmentMapPath;
    }

    public void SetKey(string value)
    {
        _environmentMapPath = value;
    }

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            _name = value;
        }
    }

    public TextElement GetSettings()
    {
        return _interpretationOptions;
    }

    public void SetSettings(TextElement value)
    {
        _interpretationOptions = value;
    }

    /// <summary>
    /// Finds the section whose prefixed key equals the given path
    /// </summary>
    /// <param name="list">sections to search</param>
    /// <param name="xmlPath">path to look for</param>
    /// <returns>The found section or null</returns>
    public static ConfigSection FindByKey(IList<ConfigSection> list, string xmlPath)
    {
        ConfigSection result = null;
        foreach (ConfigSection item in list)
        {
            if (!(ResourceStrings4.GetString(-194566019) + item.GetKey() == xmlPath))
            {
                continue;
            }
            result = item;
            break;
        }
        return result;
    }

    /// <summary>
    /// Saves object state into the xml writer.
    /// </summary>
    /// <param name="w">Xml writer.</param>
    public override void WriteXml(XmlWriter w)
    {
        if (w == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194551210));
        }
        w.WriteStartElement(ResourceStrings4.GetString(-194551501));
        WriteAttribute(w, ResourceStrings4.GetString(-194549043), GetKey());
        WriteAttribute(w, ResourceStrings4.GetString(-194549184), Name);
        WriteXmlObject(w, GetSettings());
        w.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        ConfigSection configSection = obj as ConfigSection;
        if (ReferenceEquals(configSection, null))
        {
            return false;
        }
        return configSection.Name == Name && configSection.GetKey() == GetKey() && configSection.GetSettings() == GetSettings();
    }

    public override int GetHashCode()
    {
        string text = GetKey() ?? string.Empty;
        int num2 = text.GetHashCode();
        string text2 = Name ?? string.Empty;
        return num2 ^ text2.GetHashCode() ^ ((GetSettings() == null) ? 0 : GetSettings().GetHashCode());
    }

    public static bool operator ==(ConfigSection left, ConfigSection right)
    {
        if (ReferenceEquals(left, null))
        {
            return ReferenceEquals(right, null);
        }
        return left.Equals(right);
    }

    public static bool operator !=(ConfigSection left, ConfigSection right)
    {
        return !(left == right);
    }
}
