namespace dorvoVio.MruList
{
  /// <summary>
  /// A target character file in the MRU list
  /// </summary>
  public class TargetCharacterMruListEntry : MruListEntry
  {
    /// <summary>
    /// Serialized motion profile data for the target character
    /// </summary>
    public string MotionProfileData { get; set; }
  }
}
