using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Serializable record holding a version, a name, a category, string pairs and a byte payload.
/// </summary>
sealed class VersionedRecord : ISerializable2, IShortReader, IPayloadSource, IMetadataSource
{
	public readonly List<KeyValuePair<string, string>> Pairs = 
		new List<KeyValuePair<string, string>>();

	private short version;

	IEnumerable<KeyValuePair<string, string>> IMetadataSource.
		GetEntries()
	{
		return Pairs;
	}

	public VersionedRecord()
	{
	}

	public VersionedRecord(IMetadataSource source)
	{
		if (source!=null)
		{
			SetName(source.GetName());
			SetCategory(source.GetDescription());
			Pairs.AddRange(source.GetEntries());
		}
	}

	
	[System.Runtime.CompilerServices.SpecialName]
	public short GetVersion()
	{
		return version;
	}
	
	public void SetVersion(short value)
	{
		version = value;
	}

	
	[System.Runtime.CompilerServices.SpecialName]
	public string GetName()
	{
		return name;
	}

	public void SetName(string value)
	{
		name = value;
	}

	
	[System.Runtime.CompilerServices.SpecialName]
	public string GetDescription()
	{
		return category;
	}

	public void SetCategory(string value)
	{
		category = value;
	}

	private string name;

	private string category;

	
	[System.Runtime.CompilerServices.SpecialName]
	public byte[] GetPayload()
	{
		return data;
	}

	public void SetData(byte[] value)
	{
		data = value;
	}

	private byte[] data;

	/// <summary>
	/// Copies from the source. The payload is cloned into a new array, so later changes to the
	/// source's buffer do not reach this record.
	/// </summary>
	public VersionedRecord(IShortReader source)
	{
		if (source.GetPayload() != null)
		{
			SetData(new byte[
				source.GetPayload().Length]);
			source.GetPayload().CopyTo(
				GetPayload(),0);
		}
		SetName(source.GetName());
		
		SetVersion(source.GetVersion());
		SetCategory(source.GetDescription());
		
		foreach (KeyValuePair<string, string> pair in source.GetEntries())
			Pairs.Add(pair);
	}
	
	/// <summary>
	/// Frames the fields between two fixed 16-bit markers. Read expects the same markers and field
	/// order, so both methods must change together.
	/// </summary>
	void ISerializable2.Write(BinaryWriter writer)
	{
		writer.Write((ushort)18748);
		
		writer.Write(GetVersion());
		
		// Null strings are written as empty, so a null name reads back as empty. Equals and
		// GetHashCode treat null and empty as equal to match.
		writer.Write(GetName()??string.Empty);
		
		writer.Write(GetDescription()??string.Empty);
		
		BinaryExtensions.WriteStringPairs(Pairs, writer);
		
		BinaryExtensions.WriteByteArray(writer, GetPayload());
		
		writer.Write((ushort)15945);
	}

	
	void ISerializable2.Read(BinaryReader reader)
	{
		BinaryExtensions.ReadExpectedUInt16(reader, 18748);
		
		SetVersion(reader.ReadInt16());
		
		SetName(reader.ReadString());
		
		SetCategory(reader.ReadString());
		
		BinaryExtensions.ReadStringPairs(Pairs, reader);
		
		SetData(BinaryExtensions.ReadByteArray(reader));
		
		BinaryExtensions.ReadExpectedUInt16(reader, 15945);
	}

	public override bool Equals(object obj)
	{
		VersionedRecord other = null;
		
		// Only another VersionedRecord can be equal. Null and other types return false.
		other = obj as VersionedRecord; if (other==null) return false;
		
		return BinaryExtensions.ByteArrayEquals(GetPayload(), other.GetPayload()) 
		       && (GetName()??string.Empty) == (other.GetName()??string.Empty)
		       
		       && (GetDescription()??string.Empty) == (other.GetDescription()??string.Empty)
		       
		       && BinaryExtensions.StringPairListEquals(Pairs, other.Pairs)
		       && GetVersion()==other.GetVersion();
	}

	
	/// <summary>
	/// Combines every field that Equals compares, with the same null-to-empty mapping, so that
	/// equal records hash equally.
	/// </summary>
	public override int GetHashCode()
	{
		return BinaryExtensions.ByteArrayHash(this.GetPayload()) 
		       
		       ^ (this.GetName()??string.Empty).GetHashCode()
		       
		       ^ (this.GetDescription()??string.Empty).GetHashCode() 
		       ^ BinaryExtensions.StringPairListHash(this.Pairs)
		       ^ GetVersion();
	}
}
