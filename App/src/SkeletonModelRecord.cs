/*
 * Wraps a SkeletonModel value with actor and data-size limits taken from SkeletonBinaryWriter, and
 * round-trips the model as a single Int32 through ToBytes and LoadBytes.
 */
using System.IO;
using System.Runtime.CompilerServices;
using cytaRia;
using zalleLixSkeletonModels;

internal sealed class SkeletonModelRecord : ISkeletonModelSource
{
	private SkeletonModel _model;

	private int _maxDataSize;

	private int _maxActors;

	public SkeletonModelRecord(SkeletonModel model)
	{
		Initialize(model);
	}

	[SpecialName]
	public SkeletonModel GetSkeletonModel()
	{
		return _model;
	}

	public void SetModel(SkeletonModel model)
	{
		_model = model;
	}

	[SpecialName]
	public int GetMaxDataSize()
	{
		return _maxDataSize;
	}

	public void SetMaxDataSize(int maxDataSize)
	{
		_maxDataSize = maxDataSize;
	}

	[SpecialName]
	public int GetHeight()
	{
		return _maxActors;
	}

	public void SetMaxActors(int maxActors)
	{
		_maxActors = maxActors;
	}

	internal byte[] ToBytes()
	{
		BinaryWriter writer = MemoryStreamBag.AquireWriter();
		// Only the model is written, so the limits are rebuilt by Initialize on load.
		writer.Write((int)GetSkeletonModel());
		return MemoryStreamBag.Release(writer);
	}

	internal void LoadBytes(byte[] data)
	{
		if (data == null)
		{
			throw new NullDataException();
		}
		using (MemoryStream inputStream = new MemoryStream(data))
		{
			// leaveOpen keeps the reader from closing the stream, which the outer using disposes.
			using (BinaryReader reader = new BinaryReader(inputStream, MemoryStreamBag.DefaultEncoding, leaveOpen: true))
			{
				Initialize((SkeletonModel)reader.ReadInt32());
			}
		}
	}

	/// <summary>
	/// Shared by the constructor and LoadBytes, so both paths set all three fields.
	/// </summary>
	private void Initialize(SkeletonModel model)
	{
		SetModel(model);
		SetMaxActors(SkeletonBinaryWriter.GetMaxPossibleActors(default(SkeletonModel)));
		SetMaxDataSize(SkeletonBinaryWriter.GetMaxDataSizeInBytes(default(SkeletonModel)));
	}

	/// <summary>
	/// Equality and hashing use only the model, ignoring both limits.
	/// </summary>
	public override bool Equals(object obj)
	{
		SkeletonModelRecord other = obj as SkeletonModelRecord;
		if (other == null)
		{
			return false;
		}
		return GetSkeletonModel() == other.GetSkeletonModel();
	}

	public override int GetHashCode()
	{
		return GetSkeletonModel().GetHashCode();
	}
}
