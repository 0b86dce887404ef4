using System;

/// <summary>
/// Snapshot of the batch editor's state (its file and items) for the undo history: equal keys mean
/// an unchanged batch, and TryBindTo puts the captured state back.
/// </summary>
internal sealed class BoneBindingKey : IEquatable<BoneBindingKey>
{
    private readonly BatchInfo state;

    public BoneBindingKey(BatchViewModel batch)
    {
        state = batch.ExportState();
    }

    /// <summary>
    /// Restores the captured state when the batch differs from it; true if it did.
    /// </summary>
    public bool TryBindTo(BatchViewModel batch)
    {
        if (Equals(new BoneBindingKey(batch)))
        {
            return false;
        }
        batch.RestoreState(state);
        return true;
    }

    public bool Equals(BoneBindingKey other)
    {
        if ((object)other == null)
        {
            return false;
        }
        return other.state.BatchPathname == state.BatchPathname && other.state.GetBatchName() == state.GetBatchName();
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as BoneBindingKey);
    }

    public override int GetHashCode()
    {
        return (state.BatchPathname ?? string.Empty).GetHashCode() ^ (state.GetBatchName() ?? string.Empty).GetHashCode();
    }

    public static bool operator ==(BoneBindingKey left, BoneBindingKey right)
    {
        if ((object)left != null)
        {
            return left.Equals(right);
        }
        return (object)right == null;
    }

    public static bool operator !=(BoneBindingKey left, BoneBindingKey right)
    {
        return !(left == right);
    }
}
