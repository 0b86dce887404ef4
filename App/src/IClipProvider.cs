/// <summary>
/// Exposes a single method that returns animation data as a slot.
/// </summary>
internal interface IClipProvider
{
    ISlot GetAnimationData();
}
