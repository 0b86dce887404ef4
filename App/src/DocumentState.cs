/*
 * Keeps a batch's pathname, its current ProjectItemList, and a baseline list for detecting
 * modification. IsModified compares Current with the baseline using ProjectItemList's inequality
 * operator. SaveAs moves the baseline to a clone of Current and sets the new pathname, which can
 * change only there and in the constructors. Equality and hashing cover all three values.
 */
using SharpDX;
using System;

internal sealed class DocumentState : IEquatable<DocumentState>
{
    private string _BatchPathname;

    /// <summary>
    /// A new, unnamed and empty batch.
    /// </summary>
    public DocumentState() : this(null, new ProjectItemList())
    {
    }

    /// <summary>
    /// A batch as loaded: its baseline is a clone of the loaded settings, so it starts unmodified.
    /// </summary>
    public DocumentState(string batchPathname, ProjectItemList recordingSettings) : this(batchPathname, recordingSettings, recordingSettings.Clone())
    {
    }

    /// <summary>
    /// Stores both lists as given. Clone passes cloned lists so that the copy does not share them
    /// with the original.
    /// </summary>
    public DocumentState(string batchPathname, ProjectItemList recordingSettings, ProjectItemList baseRecordingSettings)
    {
        BatchPathname = batchPathname;
        Current = recordingSettings;
        BaseRecordingSettings = baseRecordingSettings;
    }

    public string BatchPathname { get { return _BatchPathname; } private set { _BatchPathname = value; } }
    /// <summary>
    /// The reference is fixed for the object's lifetime, so edits must change the list itself.
    /// </summary>
    public readonly ProjectItemList Current;
    private ProjectItemList BaseRecordingSettings;

    public DocumentState Clone()
    {
        return new DocumentState(BatchPathname, Current.Clone(), BaseRecordingSettings.Clone());
    }

    public bool IsModified { get { return Current != BaseRecordingSettings; } }

    public bool HasPathname()
    {
        return !string.IsNullOrEmpty(BatchPathname);
    }

    public void SaveAs(string batchPathname)
    {
        BatchPathname = batchPathname;
        BaseRecordingSettings = Current.Clone();
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as DocumentState);
    }

    public bool Equals(DocumentState other)
    {
        if ((object)other == null)
            return false;

        // Both lists are compared with ProjectItemList's == operator.
        return other.BatchPathname == BatchPathname && other.Current == Current && other.BaseRecordingSettings == BaseRecordingSettings;
    }

    public override int GetHashCode()
    {
        // A null pathname hashes like an empty one, although Equals still tells them apart.
        var pathnameHash = BatchPathname != null ? BatchPathname : string.Empty;
        return pathnameHash.GetHashCode() ^
            (Current != null ? Current.GetHashCode() : 0) ^
            (BaseRecordingSettings != null ? BaseRecordingSettings.GetHashCode() : 0);
    }

    public static bool operator ==(DocumentState lhs, DocumentState rhs)
    {
        // The casts to object keep the null checks from calling this operator again. Two nulls are
        // equal.
        return (object)lhs == null ? (object)rhs == null : lhs.Equals(rhs);
    }

    public static bool operator !=(DocumentState lhs, DocumentState rhs)
    {
        return !(lhs == rhs);
    }
}
