using System;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// A stage of the pose-fitting pipeline: it works on the session snapshot it was made with,
/// is told the number of poses per batch before a run, adds its cost for each pose of a batch
/// to the caller's values, and may show its last result as a texture.
/// </summary>
public abstract class DeformerBase : IDisposable
{
	private SessionSnapshot snapshot;

	/// <summary>
	/// Scales the cost a stage adds.
	/// </summary>
	public double Weight = 1.0;

	protected DeformerBase(SessionSnapshot snapshot)
	{
		this.snapshot = snapshot;
	}

	public SessionSnapshot GetSession()
	{
		return snapshot;
	}

	public void SetSession(SessionSnapshot value)
	{
		snapshot = value;
	}

	/// <summary>
	/// The stage's last result as a texture, or null when it draws none.
	/// </summary>
	public abstract Texture2DBase GetOutputTexture();

	/// <summary>
	/// Adds the stage's cost of each pose to values[i].
	/// </summary>
	public abstract void Evaluate(PoseStore[] poses, double[] values);

	/// <summary>
	/// Called before a run of evaluations with the caller's frame or pose count; stages refresh
	/// what they read from the snapshot here.
	/// </summary>
	public virtual void PrepareBatch(int count)
	{
	}

	protected virtual void DisposeResources()
	{
	}

	public void Dispose()
	{
		DisposeResources();
	}
}
