/*
 * Groups tree nodes into levels, breadth-first. Level 0 holds the given nodes, and each later
 * level holds the distinct children of the one before. Building stops once no node in the last
 * level has children. The levels are then read by index, and Notify hands a given appearance plus
 * this instance to the callback supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using evveTix.CharacterAnimation;

public sealed class ExpansionLevels
{
    private readonly IReadOnlyList<IReadOnlyList<GaussianTreeNode>> levels;

    private readonly Action<ActorAppearance, ExpansionLevels> onNotify;

    public ExpansionLevels(IEnumerable<GaussianTreeNode> nodes, Action<ActorAppearance, ExpansionLevels> onNotifyAction)
    {
        onNotify = onNotifyAction;

        List<IReadOnlyList<GaussianTreeNode>> tmp = new List<IReadOnlyList<GaussianTreeNode>>();

        tmp.Add(nodes.ToList().AsReadOnly());

        // With an empty input, level 0 is empty, the loop never runs, and the object holds one
        // empty level.
        while (tmp.Last().Any(a => a.HasChildren()))
        {
            // Distinct keeps a child shared by two parents in the level only once.
            tmp.Add(tmp.Last().SelectMany(x => x.GetChildren()).Distinct().ToList().AsReadOnly());
        }

        levels = tmp.AsReadOnly();
    }

    public int GetLevelCount() => levels.Count;

    /// <summary>
    /// True as soon as any starting node had children.
    /// </summary>
    public bool HasExpansion() => GetLevelCount() > 1;

    /// <summary>
    /// First level.
    /// </summary>
    public IReadOnlyList<GaussianTreeNode> GetFirstLevel() => GetLevel(0);

    /// <summary>
    /// Last level.
    /// </summary>
    public IReadOnlyList<GaussianTreeNode> GetLastLevel() => GetLevel(GetLevelCount() - 1);

    public IReadOnlyList<GaussianTreeNode> GetLevel(int index) => levels[index];

    /// <summary>
    /// Adds up the level sizes, so a node that appears in two different levels is counted twice.
    /// </summary>
    public int GetTotalCount() => levels.Sum(x => x.Count);

    public bool IsFirstLevelSingle() => GetFirstLevel().Count == 1;

    /// <summary>
    /// Passes the appearance to the notification callback.
    /// </summary>
    public void Notify(ActorAppearance appearance)
        => onNotify(appearance, this);
}
