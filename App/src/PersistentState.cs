/*
 * Stores two flags, a priority and a label, and converts them to and from bytes. Serialize writes
 * the ready flag, then the busy flag, then the keyed fields held by the shared static serializer:
 * key 1 is the label as UTF-8, key 2 is the priority as an Int32. Deserialize reads the values
 * back in that same order. Equals and GetHashCode combine the flags with the serializer's
 * comparison and hash, so equality covers the same state that is serialized.
 */
using System;
using System.IO;
using System.Text;

internal sealed class PersistentState : IStateReport
{
	private bool isReady;

	private bool isBusy;

	private int priority;

	private string label;

	private static readonly KeyedSerializer<PersistentState> fieldSerializer;

	public PersistentState()
	{
		// Priority starts at PoseWriter.HeaderLength rather than zero.
		SetPriority(PoseWriter.HeaderLength);
	}

	static PersistentState()
	{
		fieldSerializer = new KeyedSerializer<PersistentState>();
		// A null label is written as an empty array and read back as an empty string, so null does
		// not survive a round trip.
		fieldSerializer.Register(1, (PersistentState state) => Encoding.UTF8.GetBytes(state.GetLabel() ?? string.Empty), delegate(PersistentState state, byte[] data)
		{
			state.SetLabel(new string(Encoding.UTF8.GetChars(data)));
		});
		// BitConverter uses the machine's byte order, and only the first four bytes are read back.
		fieldSerializer.Register(2, (PersistentState state) => BitConverter.GetBytes(state.GetPriority()), delegate(PersistentState state, byte[] data)
		{
			state.SetPriority(BitConverter.ToInt32(data, 0));
		});
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool IsReady()
	{
		return isReady;
	}

	public void SetEnabled(bool value)
	{
		isReady = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool IsBusy()
	{
		return isBusy;
	}

	public void SetLocked(bool value)
	{
		isBusy = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetPriority()
	{
		return priority;
	}

	public void SetPriority(int value)
	{
		priority = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public string GetLabel()
	{
		return label;
	}

	public void SetLabel(string value)
	{
		label = value;
	}

	internal byte[] Serialize()
	{
		BinaryWriter binaryWriter = cytaRia.MemoryStreamBag.AquireWriter();
		// This write order must match the read order in Deserialize.
		binaryWriter.Write(IsReady());
		binaryWriter.Write(IsBusy());
		fieldSerializer.Serialize(this, binaryWriter);
		return cytaRia.MemoryStreamBag.Release(binaryWriter);
	}

	internal void Deserialize(byte[] data)
	{
		if (data == null)
		{
			// Null input throws NullDataException rather than leaving the state unchanged.
			throw new NullDataException();
		}
		using MemoryStream input = new MemoryStream(data);
		using BinaryReader binaryReader = new BinaryReader(input, cytaRia.MemoryStreamBag.DefaultEncoding, leaveOpen: true);
		SetEnabled(binaryReader.ReadBoolean());
		SetLocked(binaryReader.ReadBoolean());
		fieldSerializer.Deserialize(this, binaryReader);
	}

	public override bool Equals(object obj)
	{
		// Null or any other type compares unequal.
		if (obj is PersistentState other)
		{
			if (IsReady() == other.IsReady() && IsBusy() == other.IsBusy())
			{
				return fieldSerializer.AreEqual(this, other);
			}
			return false;
		}
		return false;
	}

	public override int GetHashCode()
	{
		bool ready = IsReady();
		return ready.GetHashCode() ^ IsBusy().GetHashCode() ^ fieldSerializer.ComputeHash(this);
	}
}
