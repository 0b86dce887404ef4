using System;

/// <summary>
/// A snapshot of one frame's character poses and calibration, used to tell whether project state
/// has changed.
/// </summary>
internal sealed class ProjectFilter : IEquatable<ProjectFilter>
{
  public readonly int SubjectIndex;
  // character
  private readonly PoseSnapshot[] Characters;
  // calibration
  private readonly CalibrationSnapshot CameraMap;
  public ProjectFilter(MotionCaptureSession project, int frameId)
  {
    if (project == null)
      throw new ArgumentNullException(nameof(project));
    // data
    SubjectIndex = frameId;

    // character
    if (project.Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Calibration)
    {
      // Calibration projects take no character snapshots, and action projects take no calibration,
      // so Characters may be empty and CameraMap may be null.
      Characters = new PoseSnapshot[project.CharacterCount];
      for (var i = 0; i < project.CharacterCount; i++)
        Characters[i] = new PoseSnapshot(project, frameId, i);
    }
    else
    {
      Characters = new PoseSnapshot[0];
    }

    // calibration
    if (project.Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Action)
    {
      CameraMap = new CalibrationSnapshot(project, frameId);
    }
  }
  /// <summary>
  /// Every snapshot is applied without stopping early, so all of them run even after one reports a
  /// change.
  /// </summary>
  public bool IsAffectedBy(MotionCaptureSession project)
  {
    if (project == null)
      throw new ArgumentNullException(nameof(project));
    var b = false;
    foreach (var x in Characters)
      if (x != null)
        if (x.ApplyTo(project))
          b = true;
    if (CameraMap != null)
      if (CameraMap.TryLoadFromProject(project))
        b = true;
    return b;
  }

  #region Override bool Equals(object)
  /// <summary>
  /// Like Equals, but poses are compared only over the given bones.
  /// </summary>
  public static bool AreEquivalent(ProjectFilter left, ProjectFilter right, int[] exportedCharacterBones)
  {
    if ((object)left == null)
      return (object)right == null;
    if ((object)right == null)
      return false;
    // 1. data
    if (left.SubjectIndex != right.SubjectIndex || left.Characters.Length != right.Characters.Length)
      return false;
    // 2. character
    for (var i = 0; i < left.Characters.Length; i++)
      if (!PoseSnapshot.SameAt(left.Characters[i], right.Characters[i], exportedCharacterBones))
        return false;
    // 3. calibration
    return left.CameraMap == right.CameraMap;
  }
  public bool Equals(ProjectFilter other)
  {
    if ((object)other == null)
      return false;
    // 1. data
    if (other.SubjectIndex != SubjectIndex || other.Characters.Length != Characters.Length)
      return false;
    // 2. character
    for (var i = 0; i < Characters.Length; i++)
      if (other.Characters[i] != Characters[i])
        return false;
    // 3. calibration
    return CameraMap == other.CameraMap;
  }
  public override bool Equals(object obj) => Equals(obj as ProjectFilter);
  /// <summary>
  /// XOR makes the hash independent of character order, while Equals compares in order.
  /// </summary>
  public override int GetHashCode()
  {
    // 1. data
    var result = SubjectIndex;
    // 2. character
    foreach (var x in Characters)
      if (x != null)
        result ^= x.GetHashCode();
    // 3. calibration
    if (CameraMap != null)
      result ^= CameraMap.GetHashCode();
    return result;
  }

  public static bool operator ==(ProjectFilter left, ProjectFilter right) => (object)left == null ? (object)right == null : left.Equals(right);
  public static bool operator !=(ProjectFilter left, ProjectFilter right) => !(left == right);
  #endregion // Override bool Equals(object)

}
