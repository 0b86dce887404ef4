/*
 * Pairs an export profile with an optional motion retargeter. The shared Empty slot uses
 * ExportProfile.None with no retargeter, so HasFilter reports false for it.
 */
#pragma warning disable ALL
 
internal sealed class CharacterSlot
{
  public static readonly CharacterSlot Empty = new CharacterSlot(ExportProfile.None, null);

  private readonly ExportProfile target;
  private readonly MotionRetargeter filter;

  public CharacterSlot(ExportProfile target, MotionRetargeter filter)
  {
    this.target = target;
    this.filter = filter;
  }

  public ExportProfile GetTarget()
  {
    return this.target;
  }

  public MotionRetargeter GetFilter()
  {
    return this.filter;
  }

  public bool HasFilter()
  {
    return this.filter != null;
  }
}
