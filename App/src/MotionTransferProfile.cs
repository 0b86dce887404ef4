/*
 * Collects source-to-target bone mappings with their swing and twist weights, in insertion order.
 * GetItems returns the internal list itself, so callers see any item added later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;

internal sealed class MotionTransferProfile
{
    private List<MotionTransferProfileItem> knownConnections = new List<MotionTransferProfileItem>();

    public void AddItem(Bone3D sourceBone, string targetBoneName, float swingWeight, float twistOffset)
    {
        // Only the source bone's Name is stored, and the twistOffset argument is kept as
        // TwistWeight.
        knownConnections.Add(new MotionTransferProfileItem() { SourceBone = sourceBone.Name, TargetBone = targetBoneName, SwingWeight = swingWeight, TwistWeight = twistOffset });
    }

    public int ItemsCount => knownConnections.Count();

    public IEnumerable<MotionTransferProfileItem> GetItems()
    {
        return knownConnections;
    }
}
