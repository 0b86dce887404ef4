/*
 * Reads one typed attribute from a binary DMX stream. The layout is an int name index resolved
 * through the reader's string table, then a one-byte type code, then a value whose layout depends
 * on that type. ReadAttribute is the entry point: it fills the fields in stream order and hands
 * off to ReadValue. ReadValue dispatches on the type to read scalars, string-table strings,
 * element references, arrays or the reader's composite helpers. Unsupported types and rejected
 * string indices throw NotSupportedException, which leaves the stream partway through the
 * attribute.
 */
using System;

public sealed class DmxAttribute
{
    public int nameIndex;
    public string name;
    /// <summary>
    /// Raw type code as read; GetDmxType casts it without checking that it is a defined DmxType, so
    /// unknown codes fall through to the final throw in ReadValue.
    /// </summary>
    public byte type;
    /// <summary>
    /// Boxed value whose runtime type follows the type code, such as int, Guid, float, bool,
    /// string, byte[], TimeSpan or an array.
    /// </summary>
    public object value;
    public evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType GetDmxType()
    {
        return (evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType)type;
    }
    public static DmxAttribute ReadAttribute(DmxReader2 reader)
    {
        DmxAttribute att = new DmxAttribute();
        // The order of reads matters: name index, type byte, then value, matching the stream
        // layout.
        att.nameIndex = reader.Reader.ReadInt32();
        att.name = reader.GetString(att.nameIndex);
        att.type = reader.Reader.ReadByte();
        att.value = att.ReadValue(reader);
        return att;
    }
    private object ReadValue(DmxReader2 reader)
    {
        evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType type = GetDmxType();
        switch (type)
        {
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_UNKNOWN:
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_ELEMENT:
                {
                    int temp = reader.Reader.ReadInt32();
                    // Values of -1 or more are returned as an int element index; anything lower
                    // means a GUID string follows.
                    if (temp >= -1)
                    {
                        return temp;
                    }
                    else
                    {
                        string GuidToString = reader.ReadString();
                        // new Guid(string) throws FormatException if the text is not a valid GUID.
                        var guidObj = new Guid(GuidToString);
                        return guidObj;
                    }
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_INT:
                return reader.Reader.ReadInt32();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_FLOAT:
                return reader.Reader.ReadSingle();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_BOOL:
                return reader.Reader.ReadByte() != 0;
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_STRING:
                {
                    int length = reader.Reader.ReadInt32();
                    // The int read here is used as a string-table index, not a character count; an
                    // index the reader rejects throws.
                    if (reader.IsValidStringIndex(length))
                    {
                        return reader.GetString(length);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_BINARY:
                {
                    int length = reader.Reader.ReadInt32();
                    return reader.Reader.ReadBytes(length);
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_TIME:
                // Time is stored as an int count of ten-thousandths of a second, so 25000 becomes
                // 2.5 seconds.
                return cytaRia.TimeSpanHelper.FromSecondsPrecise(reader.Reader.ReadInt32() * 0.0001);
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_COLOR:
                return reader.ReadColor();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR2:
                return reader.ReadVector2();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR3:
                return reader.ReadVector3();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR4:
                return reader.ReadVector4();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_QANGLE:
                // This case throws before reading any value bytes.
                throw new NotSupportedException();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_QUATERNION:
                return reader.ReadQuaternion();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VMATRIX:
                return reader.ReadMatrix();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_ELEMENT_ARRAY:
                {
                    // Element arrays are read as plain int indices, with no GUID branch as in the
                    // single element case.
                    int count = reader.Reader.ReadInt32();
                    // A negative count makes the array allocation throw OverflowException.
                    var array = new int[count];
                    for (int i = 0; i < count; ++i)
                    {
                        array[i] = reader.Reader.ReadInt32();
                    }
                    return array;
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_INT_ARRAY:
                {
                    int count = reader.Reader.ReadInt32();
                    var array = new int[count];
                    for (int i = 0; i < count; ++i)
                    {
                        array[i] = reader.Reader.ReadInt32();
                    }
                    return array;
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_FLOAT_ARRAY:
                {
                    int count = reader.Reader.ReadInt32();
                    var array = new float[count];
                    for (int i = 0; i < count; ++i)
                    {
                        array[i] = reader.Reader.ReadSingle();
                    }
                    return array;
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_BOOL_ARRAY:
                {
                    int count = reader.Reader.ReadInt32();
                    var array = new bool[count];
                    for (int i = 0; i < count; ++i)
                    {
                        byte b = reader.Reader.ReadByte();
                        // Any nonzero byte reads as true.
                        array[i] = (b != 0);
                    }
                    return array;
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_STRING_ARRAY:
                {
                    int count = reader.Reader.ReadInt32();
                    var array = new string[count];
                    for (int i = 0; i < count; ++i)
                    {
                        // Array strings are read through reader.ReadString rather than the
                        // string-table index used for a single AT_STRING.
                        array[i] = reader.ReadString();
                    }
                    return array;
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_BINARY_ARRAY:
                throw new NotSupportedException();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_TIME_ARRAY:
                {
                    int count = reader.Reader.ReadInt32();
                    var array = new TimeSpan[count];
                    for (int i = 0; i < count; ++i)
                    {
                        // Same ten-thousandths-of-a-second encoding as AT_TIME, applied per
                        // element.
                        double itdz = reader.Reader.ReadInt32() * 0.0001;
                        array[i] = cytaRia.TimeSpanHelper.FromSecondsPrecise(itdz);
                    }
                    return array;
                }
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_COLOR_ARRAY:
                // Composite arrays leave count and element reading to the reader's helpers.
                return reader.ReadColorArray();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR2_ARRAY:
                return reader.ReadVector2Array();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR3_ARRAY:
                return reader.ReadVector3Array();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR4_ARRAY:
                return reader.ReadVector4Array();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_QANGLE_ARRAY:
                throw new NotSupportedException();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_QUATERNION_ARRAY:
                return reader.ReadQuaternionArray();
            case evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VMATRIX_ARRAY:
                return reader.ReadMatrixArray();
        }
        // Reached for any type code with no case above.
        throw new NotSupportedException(); //unknown type
    }
}
