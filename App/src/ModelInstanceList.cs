/*
 * Keeps a fixed-size array of ModelPart slots, any of which may be empty, and renders them as one
 * group. Skeleton, surface and thickness settings live on the list. Changing one pushes it to
 * every occupied part, and SetItem copies all three onto each new part. Parts are disposed when
 * replaced, resized away or released. Each render pass gives every part the list's world matrix
 * first.
 */
using cytaRia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A group of character renderings
/// </summary>
public sealed class ModelInstanceList : RenderableBase, IReadOnlyList<ModelPart>, IResultSink
{

    /// <summary>
    /// Null means the slot is empty; the length changes only through Resize.
    /// </summary>
    private ModelPart[] characters;
    /// <summary>
    /// These two flags are remembered so that parts created later by SetItem start with the current
    /// settings.
    /// </summary>
    private bool poseShowSkeleton = true;
    private bool poseShowSurfaces = true;
    /// <summary>
    /// Value handed to each part's SkeletonThickness, read and written through GetOpacity2 and
    /// SetOpacity2.
    /// </summary>
    private float skeletonScale = 0.7f;

    /// <summary>
    /// Create a character rendering group
    /// </summary>
    /// <param name="numCharacters">The number of characters that are there in the scene</param>
    public ModelInstanceList(int numCharacters)
    {
        // Resize's Dispose tolerates the still-null array here, then numCharacters empty slots are
        // allocated.
        Resize(numCharacters);
    }
    /// <summary>
    /// Get the total number of renderable entries in the list
    /// </summary>
    public int Count
    {
        get
        {
            return characters.Length;
        }
    }
    /// <summary>
    /// Get a drawable character from this list
    /// </summary>
    /// <param name="index">The index of the character</param>
    /// <returns>The character, or null if none there</returns>
    public ModelPart this[int index]
    {
        get
        {
            // Empty slots return null; an index outside the array throws from the array access,
            // not with SetItem's ArgumentOutOfRangeException.
            ModelPart xy = characters[index];
            return xy;
        }
    }
    /// <summary>
    /// Get an enumerator for this list
    /// </summary>
    public IEnumerator<ModelPart> GetEnumerator()
    {
        IEnumerator<ModelPart> enumerator = ((IEnumerable<ModelPart>)characters).GetEnumerator();
        return enumerator;
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        IEnumerator enumerator = characters.GetEnumerator();
        return enumerator;
    }
    /// <summary>
    /// Should the skeleton of the character be rendered into the scene
    /// </summary>
    public bool ShowBones
    {
        get
        {
            return poseShowSkeleton;
        }
        set
        {
            // Stored first so later SetItem calls inherit it, then applied to each occupied slot;
            // ShowSkin follows the same pattern.
            poseShowSkeleton = value;
            ModelPart[] array = characters;
            int length = array.Length;
            int i = 0;
            while (i < length)
            {
                ModelPart pc = array[i];
                if (pc != null)
                {
                    pc.DrawSkeleton = value;
                }
                i++;
            }
        }
    }
    /// <summary>
    /// Should the skin of the characters be rendered into the scene
    /// </summary>
    public bool ShowSkin
    {
        get
        {
            return poseShowSurfaces;
        }
        set
        {
            poseShowSurfaces = value;
            ModelPart[] array = characters;
            int length = array.Length;
            int i = 0;
            while (i < length)
            {
                ModelPart pc = array[i];
                if (pc != null)
                {
                    pc.DrawSurfaces = value;
                }
                i++;
            }
        }
    }

    public float GetOpacity2()
    {
        return skeletonScale;
    }

    public void SetOpacity2(float value)
    {
        // Sets SkeletonThickness on every occupied part and keeps the value for parts created
        // later by SetItem.
        skeletonScale = value;
        ModelPart[] array = characters;
        int length = array.Length;
        int i = 0;
        while (i < length)
        {
            ModelPart pc = array[i];
            if (pc != null)
            {
                pc.SkeletonThickness = value;
            }
            i++;
        }
    }

    public void Resize(int numCharacters)
    {
        // Old parts are disposed, and every slot of the new array starts empty, even at the same
        // size.
        Dispose();
        characters = new ModelPart[numCharacters];
    }

    public void SetItem(int index, Skeleton model, Scene2 info)
    {
        // Rejects a bad index with ArgumentOutOfRangeException before anything is touched.
        if (index < 0 || index >= characters.Length)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194608653));
        }

        if (characters[index] != null)
        {
            // The previous occupant is disposed whether the slot is being refilled or cleared by a
            // null model.
            characters[index].Dispose();
        }

        if (model != null)
        {
            var part = new ModelPart(model);
            part.ApplyDefaults(info);
            // Assigned after ApplyDefaults, so the list-wide settings are what the new part
            // carries when SetItem returns.
            part.DrawSkeleton = poseShowSkeleton;
            part.DrawSurfaces = poseShowSurfaces;
            part.SkeletonThickness = skeletonScale;
            characters[index] = part;

            return;
        }

        characters[index] = null;
    }

    protected override void ReleaseResources()
    {
        Dispose();
        base.ReleaseResources();
    }
    private void Dispose()
    {
        // Null only during the constructor's first Resize; slots are disposed but left in place.
        if (characters != null)
        {
            ModelPart[] array = characters;
            int num = array.Length;
            int i = 0;
            while (i < num)
            {
                ModelPart pc = array[i];
                if (pc != null)
                {
                    pc.Dispose();
                }
                i++;
            }
        }
    }

    public bool AnyEnabled()
    {
        // Null slots count as disabled, and an empty list gives false.
        return characters.Any((ModelPart a) => a?.Enabled ?? false);
    }

    public void SetAllEnabled(bool visible)
    {
        // Only occupied slots change; empty ones stay null.
        IEnumerable<ModelPart> enumerable = characters.Where((ModelPart a) => a != null);
        foreach (ModelPart item in enumerable)
        {
            item.Enabled = visible;
        }
    }

    public override void Render(Scene2 scene)
    {
        ModelPart[] array = characters;
        foreach (ModelPart pc in array)
        {
            if (pc != null)
            {
                // Each part gets the group's world matrix right before it renders; Prepare and
                // Consume do the same.
                pc.SetWorldMatrix(GetWorldMatrix());
                pc.Render(scene);
            }
        }
    }

    public override void Prepare(Scene2 scene)
    {
        ModelPart[] array = characters;
        foreach (ModelPart pc in array)
        {
            if (pc != null)
            {
                pc.SetWorldMatrix(GetWorldMatrix());
                pc.Prepare(scene);
            }
        }
    }

    public void Consume(Scene2 scene)
    {
        ModelPart[] array = characters;
        foreach (ModelPart pc in array)
        {
            if (pc != null)
            {
                pc.SetWorldMatrix(GetWorldMatrix());
                pc.Consume(scene);
            }
        }
    }
}
