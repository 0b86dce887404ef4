/*
 * Holds actor height records and takes, and writes them as two count-prefixed lists. Both setters
 * and Deserialize append to the existing lists rather than replacing them. Equality and hashing
 * look only at actor heights, so two frames that differ only in takes compare equal.
 */
using System.Collections.Generic;
using System.IO;
using cytaRia;
using zalleLixSkeletonModels;

internal sealed class CodecFrame : IActorCatalog
{
	private List<ActorHeightData> actorHeights = new List<ActorHeightData>();

	private List<TakeData> takes = new List<TakeData>();

	public IReadOnlyList<ActorHeightData> GetActorHeights()
	{
		return actorHeights;
	}

	public void SetActorHeights(IEnumerable<ActorHeightData> cache)
	{
		foreach (ActorHeightData item in cache)
		{
			actorHeights.Add(item);
		}
	}

	public IReadOnlyList<TakeData> GetTakes()
	{
		return takes;
	}

	public void SetTakes(IEnumerable<TakeData> items)
	{
		foreach (TakeData take in items)
		{
			takes.Add(take);
		}
	}

	public byte[] Serialize()
	{
		BinaryWriter binaryWriter = MemoryStreamBag.AquireWriter();
		// Each list is preceded by its count so Deserialize knows how many records to read.
		binaryWriter.Write(GetActorHeights().Count);
		foreach (ActorHeightData item in GetActorHeights())
		{
			binaryWriter.Write(item);
		}
		binaryWriter.Write(GetTakes().Count);
		foreach (TakeData item2 in GetTakes())
		{
			binaryWriter.Write(item2);
		}
		return MemoryStreamBag.Release(binaryWriter);
	}

	public void Deserialize(byte[] a)
	{
		using MemoryStream input = new MemoryStream(a);
		using BinaryReader c = new BinaryReader(input, MemoryStreamBag.DefaultEncoding, leaveOpen: true);
		int num = c.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			actorHeights.Add(c.ReadActorHeightData());
		}
		// The takes section is optional: data that ends after the heights still loads, with no
		// takes added.
		if (input.Position < input.Length)
		{
			int num2 = c.ReadInt32();
			for (int j = 0; j < num2; j++)
			{
				takes.Add(c.ReadTakeData());
			}
		}
	}

	public override bool Equals(object obj)
	{
		CodecFrame other = obj as CodecFrame;
		if (other == null)
		{
			return false;
		}
		IReadOnlyList<ActorHeightData> readOnlyList = other.GetActorHeights();
		if (readOnlyList.Count != actorHeights.Count)
		{
			return false;
		}
		for (int i = 0; i < actorHeights.Count; i++)
		{
			if (!actorHeights[i].Equals(readOnlyList[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// XOR makes the hash independent of order, and two equal entries cancel out; an empty list
	/// hashes to 0.
	/// </summary>
	public override int GetHashCode()
	{
		if (actorHeights.Count == 0)
		{
			return 0;
		}
		int num = actorHeights[0].GetHashCode();
		int num2 = 1;
		while (num2 < actorHeights.Count)
		{
			num ^= actorHeights[num2].GetHashCode();
			num2++;
		}
		return num;
	}
}
