/*
 * Reads, compares and writes an XML list of MarkerEntry items that carries a Count attribute and
 * two integer tables, segment sizes and indices. The constructor dispatches child elements by
 * name. Sizes must come before indices, because the index count is derived from the sizes.
 * ResolveWeights turns the tables into per-segment index and weight arrays. WriteXml emits Count
 * and the items but not the tables.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

internal sealed class RecordList : XmlSerializable
{
	private int[] lengths;
	private int[] ind;

	public int[][] SegmentIndices;

	public float[][] SegmentWeights;

	private int Count_;

	private readonly IList<MarkerEntry> jointCount = new List<MarkerEntry>();

	public RecordList() { }

	public RecordList(XmlReader xmlReader)
	{
		jointCount = new List<MarkerEntry>();

		void ReadItem()
		{
			var jointCriterion = new MarkerEntry(xmlReader);

			GetItems().Add(jointCriterion);
		}

		void ReadSizes()
		{
			int value = Count;
			// Reads Count values, one size per segment.
			lengths = ReadIntArray(xmlReader, value);
		}

		void ReadIndices()
		{
			int value = GetIndexCount();
			ind = ReadIntArray(xmlReader, value);
		}

		if (xmlReader == null)
			throw new ArgumentNullException(ResourceStrings4.GetString(-194545070));
		ExpectElement(xmlReader, ResourceStrings4.GetString(-194545447));
		Count = ReadIntAttribute(xmlReader, ResourceStrings4.GetString(-194548768), null);
		ReadElements(xmlReader, new Dictionary<string, Action>(3)
		{
			[ResourceStrings4.GetString(-194551128)] = ReadItem,
			[ResourceStrings4.GetString(-194545156)] = ReadSizes,
			[ResourceStrings4.GetString(-194545043)] = ReadIndices,
		});
		xmlReader.Skip();
	}

	/// <summary>
	/// Sum of all segment sizes times the item count; sizes [2,3] with 4 items gives 20. Throws if
	/// sizes were not read first.
	/// </summary>
	private int GetIndexCount()
	{
		int numberOfValuesInRow = 0;

		for (int i = 0; i < lengths.Length; i++)
		{
			numberOfValuesInRow += lengths[i];
		}

		return numberOfValuesInRow * GetItems().Count;
	}

	public void ResolveWeights(IList<BoneInfo> joints)
	{
		foreach (var current in GetItems())
		{
			// Only items whose name matches the resource string are used; a later match overwrites
			// earlier results.
			if (!(current.GetName() == ResourceStrings4.GetString(-194545051)))
				continue;

			var original = BoneInfo
				.Load2(joints, current.GetLabel())
				.GetFloatArray()
				.ToArray();

			// Each segment i gets lengths[i] entries.
			SegmentIndices = new int[lengths.Length][];
			SegmentWeights = new float[lengths.Length][];
			int vertexIndex = 0;
			{
				for (int i = 0; i < lengths.Length; i++)
				{
					SegmentIndices[i] = new int[lengths[i]];
					SegmentWeights[i] = new float[lengths[i]];

					for (int j = 0; j < lengths[i]; j++)
					{
						// Indices are consumed in pairs: the first value is stored as the index,
						// the second picks the weight from the label's float array. Sizes [2] use
						// ind[0..3]: indices {ind[0], ind[2]}, weights {original[ind[1]],
						// original[ind[3]]}.
						SegmentIndices[i][j] = ind[vertexIndex++];
						SegmentWeights[i][j] = original[ind[vertexIndex++]];
					}
				}
			}
		}
	}

	public override void WriteXml(XmlWriter xmlWriter)
	{
		if (xmlWriter == null)
			throw new ArgumentNullException(ResourceStrings4.GetString(-194545038));
		xmlWriter.WriteStartElement(ResourceStrings4.GetString(-194545447));
		WriteAttribute(xmlWriter, ResourceStrings4.GetString(-194548768), Count);
		WriteXmlList(xmlWriter, GetItems(), null);
		xmlWriter.WriteEndElement();
	}

	public int Count
	{
		get
		{
			return Count_;
		}

		set
		{
			Count_ = value;
		}
	}

	public IList<MarkerEntry> GetItems()
	{
		return jointCount;
	}

	public override bool Equals(object obj)
	{
		var other = obj as RecordList;
		if (other is null)
			return false;

		// Equality covers Count, items, indices and sizes, but not the resolved segment arrays.
		return other.Count == Count
			&& SequenceEqual(other.GetItems(), GetItems())
			&& SequenceEqual(other.ind, ind)
			&& SequenceEqual(other.lengths, lengths);
	}

	public override int GetHashCode()
	{
		return Count.GetHashCode()
			^ SequenceHashCode(GetItems())
			^ SequenceHashCode(lengths)
			^ SequenceHashCode(ind);
	}

	public static bool operator ==(RecordList left, RecordList right)
	{
		// Two null operands are equal; a null left with a non-null right is not.
		if (left is null)
			return right is null;

		return left.Equals(right);
	}

	public static bool operator !=(RecordList left, RecordList right)
	{
		return !(left == right);
	}
}
