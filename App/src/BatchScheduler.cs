using evveTix.CharacterAnimation;


using System.Windows;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using SharpDX;
using System.ServiceModel;
using System.ServiceModel.Channels;

/// <summary>
/// Channels belonging to one bone, with the bone fixed at construction.
/// </summary>
public sealed class BoneChannelList : System.Collections.Generic.List<BoneChannel>
{
	private evveTix.CharacterAnimation.Bone3D bone;

	public BoneChannelList(evveTix.CharacterAnimation.Bone3D bone)
	{
		SetBone(bone);
	}

	public evveTix.CharacterAnimation.Bone3D GetBone()
	{
		return bone;
	}

	private void SetBone(evveTix.CharacterAnimation.Bone3D value)
	{
		bone = value;
	}

	public int CountItems()
	{
		return Count;
	}

	/// <summary>
	/// Counts the channels whose metric is a vector, so it is always at most Count.
	/// </summary>
	public int CountActive()
	{
		int count = 0;
		System.Collections.Generic.List<BoneChannel>.Enumerator enumerator = base.GetEnumerator();
		while (enumerator.MoveNext())
		{
			BoneChannel channel = enumerator.Current;
			if (channel.GetSource().IsCurrentVector())
			{
				count = count + 1;
			}
		}
		return count;
	}
}

/// <summary>
/// Runs queued jobs one generation step at a time; each job is paired with a batch queued at the
/// same moment, so the two queues must stay in step.
/// </summary>
public abstract class BatchScheduler : IMarkerSet
{
	private ModifierBase currentJob;

	protected GenerationCounter ActiveBatch;

	protected System.Collections.Generic.Queue<ModifierBase> PendingJobs;

	protected System.Collections.Generic.Queue<GenerationCounter> PendingBatches;

	protected int StartGeneration;

	protected int EndGeneration;

	protected int GenerationSize;

	protected int RemainingGenerations;

	protected int GenerationsDone;

	protected RandomSource4 Clock = new RandomSource4();

	public abstract GenerationCounter CreateBatch(int p0, int p1);

	protected abstract void StepGeneration();

	public abstract void FinishGeneration();

	public BatchScheduler(int startGeneration, int endGeneration)
	{
		StartGeneration = startGeneration;
		EndGeneration = endGeneration;
		// GenerationSize and RemainingGenerations begin as the constructor bounds and are replaced
		// once a job loads.
		GenerationSize = startGeneration;
		RemainingGenerations = endGeneration;
		PendingJobs = new System.Collections.Generic.Queue<ModifierBase>();
		PendingBatches = new System.Collections.Generic.Queue<GenerationCounter>();
	}

	[System.Runtime.CompilerServices.SpecialName]
	public ModifierBase GetFirst()
	{
		return currentJob;
	}

	protected void SetCurrentJob(ModifierBase job)
	{
		currentJob = job;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public GenerationCounter GetSecond()
	{
		return ActiveBatch;
	}

	/// <summary>
	/// Ready means no job is running and none is waiting.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public bool IsReady()
	{
		if (GetFirst() != null)
		{
			return false;
		}
		return PendingJobs.Count == 0;
	}

	/// <summary>
	/// Percentage of the current job's GetIndex() already done; with no current job this reports
	/// 100.
	/// </summary>
	public double GetProgress()
	{
		if (GetFirst() != null)
		{
			// A job whose GetIndex() is 0 yields a division by zero here, giving infinity or NaN
			// rather than an exception.
			return 100.0 * GenerationsDone / GetFirst().GetIndex();
		}
		return 100.0;
	}

	public bool IsExhausted()
	{
		return RemainingGenerations <= 0;
	}

	/// <summary>
	/// Drops all queued and current work without calling FinishGeneration.
	/// </summary>
	public void Reset()
	{
		PendingJobs.Clear();
		PendingBatches.Clear();
		SetCurrentJob(null);
		ActiveBatch = null;
	}

	/// <summary>
	/// The batch starts at the given batch's current generation and size, or at the job's own index
	/// and size when no batch is given.
	/// </summary>
	public void Assign(ModifierBase job, GenerationCounter batch = null)
	{
		PendingJobs.Enqueue(job);
		int first = batch != null ? batch.GetCurrentGeneration() : job.GetIndex();
		PendingBatches.Enqueue(this.CreateBatch(first, batch != null ? batch.GenerationSize : job.GenerationSize));
	}

	/// <summary>
	/// Advances by one step; repeated calls drive the whole queue.
	/// </summary>
	public void Clear()
	{
		if (!IsReady())
		{
			if (GetFirst() == null)
			{
				LoadNextJob();
			}
			// Once the loaded job reports no generations, it is marked fully done and dropped
			// without FinishGeneration.
			if (RemainingGenerations > 0)
			{
				StepGeneration();
				// FinishGeneration runs only after GenerationsDone, which StepGeneration is
				// expected to raise, reaches the job's GetIndex().
				if (GenerationsDone >= GetFirst().GetIndex())
				{
					FinishGeneration();
					SetCurrentJob(null);
				}
			}
			else
			{
				GenerationsDone = GetFirst().GetIndex();
				SetCurrentJob(null);
			}
		}
	}

	/// <summary>
	/// Dequeues a job and its batch together and fires the job's completion callback at load time,
	/// before any step is run.
	/// </summary>
	protected virtual void LoadNextJob()
	{
		SetCurrentJob(PendingJobs.Dequeue());
		ActiveBatch = PendingBatches.Dequeue();
		if (GetFirst().GetCompleted() != null)
		{
			GetFirst().GetCompleted()();
		}
		GenerationSize = GetFirst().GenerationSize;
		RemainingGenerations = GetFirst().GetRoot().ValueCount();
		GenerationsDone = 0;
	}

	/// <summary>
	/// Blocks until every queued job has finished; if StepGeneration never advances
	/// GenerationsDone, this never returns.
	/// </summary>
	public void Refresh()
	{
		while (!IsReady())
		{
			Clear();
		}
	}
}

/// <summary>
/// Converts between DmxType values, their lowercase names and .NET types.
/// </summary>

/// <summary>
/// Immutable key/value pair stored as one XML element with two attributes; equality and the hash
/// use both strings.
/// </summary>
internal sealed class KeyValueEntry : XmlSerializable
{
	private readonly string key;

	private readonly string value;

	/// <summary>
	/// The parameter order is value then key; both must be non-empty.
	/// </summary>
	public KeyValueEntry(string value, string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			throw new System.ArgumentNullException(
				ResourceStrings4.GetString(-194550776));
		}
		if (string.IsNullOrEmpty(value))
		{
			throw new System.ArgumentNullException(
				ResourceStrings4.GetString(-194550781));
		}
		this.key = key;
		this.value = value;
	}

	/// <summary>
	/// Reads both attributes, then skips the element so the reader sits after it.
	/// </summary>
	public KeyValueEntry(System.Xml.XmlReader reader)
	{
		if (reader == null)
		{
			throw new System.ArgumentNullException(
				ResourceStrings4.GetString(-194550754));
		}
		XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194549036));
		// Unlike the other constructor, this path does not check for empty values, so it depends
		// on what ReadOptionalAttribute returns.
		key = XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194550743), true);
		value = XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194548740), true);
		reader.Skip();
	}

	public override void WriteXml(System.Xml.XmlWriter writer)
	{
		if (writer == null)
		{
			throw new System.ArgumentNullException(
				ResourceStrings4.GetString(-194550746));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194549036));
		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194550743), Key());
		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194548740), Value());
		writer.WriteEndElement();
	}

	public string Key()
	{
		return key;
	}

	public string Value()
	{
		return value;
	}

	public override bool Equals(object obj)
	{
		KeyValueEntry other = obj as KeyValueEntry;
		if ((object)other == null)
		{
			return false;
		}
		return other.Value() == Value() && other.Key() == Key();
	}

	public override int GetHashCode()
	{
		// A null key or value from XML makes this throw.
		return Value().GetHashCode() ^ Key().GetHashCode();
	}

	public static bool operator ==(KeyValueEntry left, KeyValueEntry right)
	{
		// Two null references are equal, and a null is never equal to an instance.
		if ((object)left != null)
		{
			return left.Equals(right);
		}
		return (object)right == null;
	}

	public static bool operator !=(KeyValueEntry left, KeyValueEntry right)
	{
		return !(left == right);
	}
}
