using evveTix.CharacterAnimation.Tracking;
using SharpDX;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A node in a tree of Gaussian objects.
/// </summary>
public class GaussianTreeNode
{
    /// <summary>
    /// The wrapped object is shared by reference, so SetColor changes the same instance any other
    /// holder sees.
    /// </summary>
    private GaussianObject object_field;

    /// <summary>
    /// The index of this node.
    /// </summary>
    private readonly int body_part_field;

    /// <summary>
    /// The children of this node.
    /// </summary>
    private IReadOnlyList<GaussianTreeNode> children_field;

    /// <summary>
    /// Initializes a new instance of the <see cref="GaussianTreeNode"/> class.
    /// </summary>
    /// <param name="budObject">A Gaussian object.</param>
    /// <param name="budBodyPart">The index of this node.</param>
    /// <param name="budChildren">The children of this node.</param>
    public GaussianTreeNode(GaussianObject budObject, int budBodyPart, IEnumerable<GaussianTreeNode> budChildren = null)
    {
        this.object_field = budObject;
        this.body_part_field = budBodyPart;
        // The children are copied into a read-only list, so later changes to the caller's sequence
        // never reach the tree; null means a leaf.
        this.children_field = (budChildren ?? Enumerable.Empty<GaussianTreeNode>()).ToList().AsReadOnly();
    }

    /// <summary>
    /// Gets gaussian object.
    /// </summary>
    /// <returns>Gaussian object.</returns>
    public GaussianObject GetGaussian()
    {
        return this.object_field;
    }

    /// <summary>
    /// Gets the index.
    /// </summary>
    /// <returns>The index.</returns>
    public int GetIndex()
    {
        return this.body_part_field;
    }

    /// <summary>
    /// Gets the children.
    /// </summary>
    /// <returns>The children.</returns>
    public IReadOnlyList<GaussianTreeNode> GetChildren()
    {
        return this.children_field;
    }

    /// <summary>
    /// Gets a value indicating whether this node has children.
    /// </summary>
    /// <returns><c>true</c> if this node has children.</returns>
    public bool HasChildren()
    {
        return this.GetChildren().Count > 0;
    }

    /// <summary>
    /// Gets a value indicating whether this node is a leaf node.
    /// </summary>
    /// <returns><c>true</c> if number of children is 0.</returns>
    public bool IsLeaf()
    {
        // The null check never fires, because the constructor always stores a list.
        return this.GetChildren() == null || this.GetChildren().Count == 0;
    }

    /// <summary>
    /// Gets the number of leaves.
    /// </summary>
    /// <returns>Number of leaves.</returns>
    public int CountLeaves()
    {
        if (!this.IsLeaf())
        {
            // A tree of one root with three leaf children counts 3; a lone node counts itself as
            // 1.
            return this.GetChildren().Sum(budNode => budNode.CountLeaves());
        }

        return 1;
    }

    /// <summary>
    /// Gets the number of edges.
    /// </summary>
    /// <returns>The number of edges.</returns>
    public int CountEdges()
    {
        if (!this.IsLeaf())
        {
            // Depth follows only the first child, so a node whose first child is a leaf counts 2
            // edges whatever its other children are.
            if (this.GetDepth() != 1)
            {
                // Each inner node above depth 1 adds one edge to the sum of its children's edges.
                return this.GetChildren().Sum(budNode => budNode.CountEdges()) + 1;
            }

            return 2;
        }

        return 0;
    }

    /// <summary>
    /// Gets the number of nodes.
    /// </summary>
    /// <returns>Number of nodes.</returns>
    public int CountNodes()
    {
        if (!this.IsLeaf())
        {
            // Each inner node adds itself to its children's totals, so a root with three leaves
            // gives 4.
            return this.GetChildren().Sum(budNode => budNode.CountNodes()) + 1;
        }

        return 1;
    }

    /// <summary>
    /// Gets the depth.
    /// </summary>
    /// <returns>Depth.</returns>
    public int GetDepth()
    {
        if (!this.IsLeaf())
        {
            // Depth follows the first child only, so uneven branches are measured by their first
            // path; a leaf has depth 0.
            return this.GetChildren()[0].GetDepth() + 1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Sets the node color.
    /// </summary>
    /// <param name="budColor">A color.</param>
    public void SetColor(Color budColor)
    {
        this.object_field.Color = budColor;
    }
}
