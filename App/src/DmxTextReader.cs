/*
 * Parses a line-oriented text DMX stream into a tree of DmxValue objects, then indexes its element
 * nodes by Guid. The constructor discards the header line, and ReadValues must run before
 * ReadValueMap, because the map is built by walking the roots that ReadValues stores. Parsing is
 * recursive descent: each value line gives a type name and an optional inline value, and a type
 * with no inline value opens a block on the following lines. That block is read as a keyed
 * element, an element list, a scalar array or a binary run, up to its closing marker. Every read
 * goes through ReadLine, which trims whitespace and counts lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;
using cytaRia;
using SharpDX;

public sealed class DmxTextReader : DmxReader
{
    private Stream inputStream;
    private TextReader reader;

    /// <summary>
    /// Incremented on every ReadLine call, including the final one that returns null at end of
    /// stream.
    /// </summary>
    int _lineNumber;
    /// <summary>
    /// Set by ReadValues and walked by ReadValueMap; null until ReadValues has run.
    /// </summary>
    DmxValue[] rootValues;
    Dictionary<Guid, DmxValue> valuesByGuid;

    public DmxTextReader(Stream inputStream)
    {
        this.inputStream = inputStream;
        this.reader = new StreamReader(inputStream);

        // read header string
        ReadLine();
    }

    public override DmxValue[] ReadValues()
    {
        // The top-level list ends at end of stream or at the first terminator line that
        // ReadLineAndParse turns into null.
        rootValues = ParseValueList();
        return rootValues;
    }

    DmxValue[] ParseValueList()
    {
        var list = new List<DmxValue>();
        DmxValue v;

        // Each pass consumes one value line plus any block it opens, so nested blocks are fully
        // read before the next sibling; a null from ParseValueLine ends this level.
        do
        {
            v = ParseValueLine();
            if (v != null)
                list.Add(v);

        } while (v != null);

        return list.ToArray();
    }


    public override Dictionary<Guid, DmxValue> ReadValueMap()
    {
        valuesByGuid = new Dictionary<Guid, DmxValue>();

        // If ReadValues has not run, rootValues is still null and this throws
        // NullReferenceException.
        for (int i = 0; i < rootValues.Length; i++)
        {
            IndexElement(rootValues[i]);
        }

        return valuesByGuid;
    }

    /// <summary>
    /// Any value with SubKeys is treated as an element and must carry the resource-named key
    /// holding a Guid string. Recursion covers both keyed children and element-array members, so
    /// elements at any depth reach valuesByGuid.
    /// </summary>
    void IndexElement(DmxValue root)
    {
        if (root.SubKeys != null)
        {
            // this may be an element, so index it
            var id = root.SubKeys[ResourceStrings4.GetString(-194549043)];
            var guid = new Guid((string)id.Value);
            // Add throws ArgumentException when two elements share a Guid, and a missing id key
            // makes the indexer above throw KeyNotFoundException.
            valuesByGuid.Add(guid, root);

            // do the sub-keys, which may contain elements
            foreach (var keyval in root.SubKeys)
            {
                IndexElement(keyval.Value);
            }
        }

        //do array inside TYPE_ELEMENT too
        if (root.Type == DmxType.AT_ELEMENT_ARRAY)
        {
            // An element-array value has Value set but no SubKeys, so its members are reached only
            // through this branch.
            foreach (var value in (DmxValue[])root.Value)
            {
                IndexElement(value);
            }
        }
    }


    /// <summary>
    /// Returns the tokens of the next non-blank line. It returns null at end of stream, or when the
    /// comma-trimmed line equals either terminator string; ParseValueList and ParseKeyValues both
    /// stop their loops on that null.
    /// </summary>
    string[] ReadLineAndParse()
    {
        string line;
        // read a line of text from the stream
        while ((line = ReadLine()) != null && line.Length == 0)
            continue;

        if (line == null)
            return null;

        // trim any trailing , in cse its an empty quoted value (no need for a regexp)
        var parsedLine = line.Trim(',');
        // Commas are trimmed from both ends before this comparison, so a terminator followed by a
        // comma still ends the block.
        if (parsedLine == ResourceStrings4.GetString(-194571940))
            return null;
        if (parsedLine == ResourceStrings4.GetString(-194556714))
            return null;

        // RemoveEmptyEntries drops empty pieces from adjacent separators, so the token count
        // reflects only the non-empty parts.
        var words = parsedLine.Split(new[] { ResourceStrings4.GetString(-194539607) }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < words.Length; i++)
        {
            // Only surrounding double quotes are removed; quotes inside a token stay.
            words[i] = words[i].Trim(new[] { '"' });
        }

        return words;
    }

    /// <summary>
    /// Reads one keyed line inside a block: the key, the type name, and an optional inline value.
    /// With only two tokens, the value is a block on the following lines. A null Value in the
    /// result tells ParseKeyValues the block has ended.
    /// </summary>
    public KeyValuePair<string, DmxValue> ReadKeyValue()
    {
        var tokens = ReadLineAndParse();

        if (tokens == null)
            return MakeNamedValue(null, null);


        var name = tokens[0];
        var typeName = tokens[1];

        if (tokens.Length == 3)
        {
            var v = ParseValueLine(typeName, tokens[2]);
            return MakeNamedValue(name, v);
        }
        if (tokens.Length == 2)
        {
            var v = ParseValueLine(typeName);
            return MakeNamedValue(name, v);
        }

        // Four or more tokens reach this point and are rejected as malformed.
        throw new FileFormatException();
    }

    KeyValuePair<string, DmxValue> MakeNamedValue(string name, DmxValue val)
    {
        return new KeyValuePair<string, DmxValue>(name, val);
    }

    /// <summary>
    /// Like ReadKeyValue but for unnamed list entries, so the type name is the first token and any
    /// inline value the second.
    /// </summary>
    DmxValue ParseValueLine()
    {
        var tokens = ReadLineAndParse();

        if (tokens == null)
            return null;


        var typeName = tokens[0];

        if (tokens.Length == 2)
        {
            return ParseValueLine(typeName, tokens[1]);
        }
        else if (tokens.Length == 1)
        {
            return ParseValueLine(typeName);

        }

        throw new FileFormatException();
    }

    /// <summary>
    /// Inline form: MakeValue converts the single value string according to the mapped type, while
    /// TypeString keeps the name as written.
    /// </summary>
    DmxValue ParseValueLine(string typeName, string valueString)
    {
        var val = new DmxValue();
        val.TypeString = typeName;
        val.Type = DmxTypeMapper.ParseType(typeName);
        val.Value = MakeValue(valueString, val.Type);
        return val;
    }

    DmxValue ParseValueLine(string typeName)
    {
        var val = new DmxValue();
        val.TypeString = typeName;
        val.Type = DmxTypeMapper.ParseType(typeName);

        // Element arrays are tested first, so they take the element-list path whatever IsArrayType
        // reports for them.
        if (val.Type == DmxType.AT_ELEMENT_ARRAY)
        {
            var array = ReadElementArray();
            val.Value = array;
        }
        else if (DmxTypeMapper.IsArrayType(val.Type))
        {
            val.Value = ParseSimplyArrayBlock(val.Type);
        }
        else if (val.Type == DmxType.AT_BINARY)
        {
            val.Value = ParseBinaryBlock();
        }
        else
        {
            // Every remaining type is read as a keyed element block. This is the only branch that
            // sets SubKeys, which is how IndexElement recognises elements.
            val.SubKeys = ParseKeyValues();
        }

        return val;
    }

    /// <summary>
    /// Requires the opening marker line, then collects pairs until ReadKeyValue returns a null
    /// value; a repeated key within one block makes Add throw ArgumentException.
    /// </summary>
    Dictionary<string, DmxValue> ParseKeyValues()
    {
        // should be on an open brace line
        if (ReadLine() != ResourceStrings4.GetString(-194571964))
            throw new FileFormatException();

        // parse all valid key vales within this block
        var map = new Dictionary<string, DmxValue>();
        KeyValuePair<string, DmxValue> kv;

        do
        {
            kv = ReadKeyValue();
            if (kv.Value != null)
                map.Add(kv.Key, kv.Value);

        } while (kv.Value != null);

        return map;
    }

    public DmxValue[] ReadElementArray()
    {
        // After the opening marker, the same unnamed value list used at top level is read; it
        // stops at the terminator line.
        if (ReadLine() != ResourceStrings4.GetString(-194539613))
            throw new FileFormatException();

        // should only be elements in this array
        return ParseValueList();
    }


    object ParseSimplyArrayBlock(DmxType arrayType)
    {
        if (ReadLine() != ResourceStrings4.GetString(-194539613))
            throw new FileFormatException();

        List<string> items = new List<string>();

        while (true)
        {
            // read a line of text from the stream
            string line = ReadLine();

            if (line == null)
                break;

            string trimmedLine = line.Trim(',');
            if (trimmedLine == ResourceStrings4.GetString(-194556714))
                break;

            items.Add(trimmedLine.Trim('"'));
        }

        return MakeValue(items.ToArray(), arrayType);
    }

    /// <summary>
    /// Consumes lines up to one equal to the opening marker, or to end of stream, so parsing
    /// resumes on the line after the block.
    /// </summary>
    byte[] ParseBinaryBlock()
    {
        if (ReadLine() != ResourceStrings4.GetString(-194546952))
            throw new FileFormatException();

        string data = string.Empty;

        // read lines until we hit a quote at the end
        while (true)
        {
            string line = ReadLine();

            if (line == ResourceStrings4.GetString(-194546952) || line == null)
                break;
            else
                data += line;
        }

        return new byte[0];
    }

    /// <summary>
    /// Trimming here lets every marker comparison ignore indentation; a null result is passed
    /// through to signal end of stream.
    /// </summary>
    string ReadLine()
    {
        string s = reader.ReadLine();
        _lineNumber++;

        if (s != null)
            s = s.Trim();

        return s;
    }

    /// <summary>
    /// Binary, string, vector2, vector4 and qangle stay raw strings, an element value becomes a
    /// DmxElementRef built from the string, and any unlisted type also falls through to the raw
    /// string.
    /// </summary>
    static object MakeValue(string value, DmxType type)
    {
        switch (type)
        {
            case DmxType.AT_BINARY:
            case DmxType.AT_STRING:
            case DmxType.AT_VECTOR2:
            case DmxType.AT_VECTOR4:
            case DmxType.AT_QANGLE:
                return value;
            case DmxType.AT_INT:
                return MakeInt(value);
            case DmxType.AT_BOOL:
                return MakeBool(value);
            case DmxType.AT_TIME:
                return MakeTimeSpan(value);
            case DmxType.AT_COLOR:
                return MakeColor(value);
            case DmxType.AT_FLOAT:
                return MakeFloat(value);
            case DmxType.AT_VECTOR3:
                return MakeVector3(value);
            case DmxType.AT_QUATERNION:
                return MakeQuaternion(value);
            case DmxType.AT_ELEMENT:
                return new DmxElementRef(value);
        }

        return value;
    }

    /// <summary>
    /// Scalar-array items are converted one by one; an array type without a case here is returned
    /// as the original string array.
    /// </summary>
    static object MakeValue(string[] value, DmxType type)
    {
        switch (type)
        {
            case DmxType.AT_INT_ARRAY:
                {
                    var val = new int[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        val[i] = MakeInt(value[i]);
                    }
                    return val;
                }
            case DmxType.AT_BOOL_ARRAY:
                {
                    var val = new bool[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        val[i] = MakeBool(value[i]);
                    }
                    return val;
                }
            case DmxType.AT_TIME_ARRAY:
                {
                    var val = new TimeSpan[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        val[i] = MakeTimeSpan(value[i]);
                    }
                    return val;
                }
            case DmxType.AT_FLOAT_ARRAY:
                {
                    var val = new float[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        val[i] = MakeFloat(value[i]);
                    }
                    return val;
                }
            case DmxType.AT_VECTOR3_ARRAY:
                {
                    var val = new Vector3[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        val[i] = MakeVector3(value[i]);
                    }
                    return val;
                }
            case DmxType.AT_QUATERNION_ARRAY:
                {
                    var val = new Quaternion[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        val[i] = MakeQuaternion(value[i]);
                    }
                    return val;
                }
        }

        return value;
    }

    static int MakeInt(string value)
    {
        return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    static bool MakeBool(string value)
    {
        // Any non-zero integer is true, so 2 gives true and 0 gives false; a word such as true
        // makes int.Parse throw FormatException.
        return MakeInt(value) != 0;
    }

    static TimeSpan MakeTimeSpan(string value)
    {
        // The invariant culture makes a period the decimal separator whatever the machine's
        // locale.
        return TimeSpanHelper.FromSecondsPrecise(double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
    }


    static Color MakeColor(string value)
    {
        // Splitting on single spaces or tabs keeps empty parts, so two adjacent separators add a
        // part and fail the count check. Example: 255 128 0 255 gives R 255, G 128, B 0, A 255.
        var vec = value.Split(new[] { ' ', '\t' });
        if (vec.Length != 4)
            throw new FileFormatException();

        Color v = Color.Black;
        v.R = (byte)MakeInt(vec[0]);
        v.G = (byte)MakeInt(vec[1]);
        v.B = (byte)MakeInt(vec[2]);
        v.A = (byte)MakeInt(vec[3]);

        return v;
    }

    static float MakeFloat(string value)
    {
        return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    static Vector3 MakeVector3(string value)
    {
        // Needs exactly three floats, so 1 2.5 -3 gives X 1, Y 2.5, Z -3.
        var vec = value.Split(new[] { ' ', '\t' });
        if (vec.Length != 3)
            throw new FileFormatException();

        Vector3 v;
        v.X = MakeFloat(vec[0]);
        v.Y = MakeFloat(vec[1]);
        v.Z = MakeFloat(vec[2]);
        return v;
    }

    static Quaternion MakeQuaternion(string value)
    {
        // Components are read in X, Y, Z, W order, so W is the fourth number.
        var vec = value.Split(new[] { ' ', '\t' });
        if (vec.Length != 4)
            throw new FileFormatException();

        Quaternion v;
        v.X = MakeFloat(vec[0]);
        v.Y = MakeFloat(vec[1]);
        v.Z = MakeFloat(vec[2]);
        v.W = MakeFloat(vec[3]);
        return v;
    }

    public override void Dispose()
    {
        // Closing the StreamReader also closes the stream it wraps.
        reader.Close();
    }
}
