using System.IO;

/// <summary>
/// BinaryReader sees no field markers, so Read must consume exactly what Write emits, in the same
/// types and order. One mismatch shifts every later field.
/// </summary>
internal interface ISerializable2
{
    void Read(BinaryReader reader);
    void Write(BinaryWriter writer);
}
