using cytaRia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Class to hold assembly chain configuration
/// </summary>
sealed class ProjectItemList : IEquatable<ProjectItemList>
{
    public readonly IList<ProjectBatchItem> Items = new List<ProjectBatchItem>();

    public ProjectItemList() { }

    /// <summary>
    /// Copies by formatting this list and parsing it back, so the clone holds new item objects
    /// built from the text form; anything ToString does not write is lost.
    /// </summary>
    public ProjectItemList Clone()
    {
        var instance = this;
        ProjectItemList.TryParse(instance.ToString(), out ProjectItemList clone);
        return clone;
    }

    /// <summary>
    /// Changes the output file path of the <paramref name="chainIndex"/>-th iPi file to the <paramref name="newOutput"/>.
    /// </summary>
    /// <param name="chainIndex">The zero-based index.</param>
    /// <param name="newOutput">The new output path.</param>
    public void SetOutputPath(int chainIndex, string newOutput)
    {
        if (chainIndex < 0 || chainIndex >= Items.Count)
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194567462));
        if (string.IsNullOrEmpty(newOutput))
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567467));

        var finput = Items[chainIndex];
        var fnameOut = finput.GetOutputFullPathname();

        finput.OutputProjectPathname = newOutput;
        var newOutputFull = finput.GetOutputFullPathname();

        // Only later items can consume this item's output, so the scan starts after chainIndex and
        // rewrites every later reader of the old output path.
        int i = chainIndex + 1;
        for (; i < Items.Count; i++)
        {
            var finput2 = Items[i];
            if (string.Equals(finput2.InputProjectPathname, fnameOut, StringComparison.InvariantCultureIgnoreCase))
            {
                // An in-place item reads and writes the same file, so its output moves with its
                // input to keep it in place.
                if (finput2.IsInPlace())
                    finput2.OutputProjectPathname = newOutputFull;
                finput2.InputProjectPathname = newOutputFull;
            }
        }
    }

    /// <summary>
    /// Changes the input file path of the <paramref name="chainIndex"/>-th iPi file in chain
    /// </summary>
    /// <param name="chainIndex">zero based index</param>
    /// <param name="newInput">new input path</param>
    public void SetInputPath(int chainIndex, string newInput)
    {
        if (chainIndex < 0 || chainIndex >= Items.Count)
            throw new ArgumentOutOfRangeException(nameof(chainIndex));
        if (string.IsNullOrEmpty(newInput))
            throw new ArgumentNullException(nameof(newInput));
        if (!PathUtils.IsValidFullPathname(newInput))
            throw new ArgumentException("newInput is not a valid filename");

        var finput = Items[chainIndex];
        // For an in-place item the new input is also its new output, so SetOutputPath runs first
        // to re-point later items that read the old file.
        if (finput.IsInPlace())
            SetOutputPath(chainIndex, newInput); // replaces all same input and output
        finput.InputProjectPathname = newInput;
    }

    #region overrides
    public override string ToString()
    {
        ProjectBatchItem fileii = null;
        var sb = new StringBuilder();
        foreach (var fii in Items)
        {
            fileii = fii;
            if (fileii != null)
            {
                // The separator goes only between items, and null items are skipped, so an empty
                // or all-null list gives an empty string.
                if (sb.Length != 0)
                    sb.Append(ResourceStrings4.GetString(-194560739));
                sb.Append(fileii.ToString());
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Initializes a new instance of <see cref="ProjectItemList"/> from <paramref name="s"/>.
    /// </summary>
    /// <param name="s">string that contains the structure. Structure is defined by
    /// elements seperated by a separator with each element in format
    /// like ("input","output")
    /// </param>
    public static bool TryParse(string s, out ProjectItemList chain)
    {
        chain = null;

        if (s == null)
            return false;

        // Empty entries are dropped, so doubled or trailing separators add no items. Elements that
        // fail to parse are skipped, so any non-null string returns true, even if the list ends up
        // empty.
        string[] flist = s.Split(new string[] { ResourceStrings4.GetString(-194560745) }, StringSplitOptions.RemoveEmptyEntries);

        chain = new ProjectItemList();
        foreach (var st in flist)
        {
            if (ProjectBatchItem.TryParse(st, out ProjectBatchItem newChainElement))
            {
                chain.Items.Add(newChainElement);
            }
        }
        return true;
    }
    public override bool Equals(object obj)
    {
        return Equals(obj as ProjectItemList);
    }
    public bool Equals(ProjectItemList other)
    {
        if ((object)other == null)
            return false;

        // Order matters: the same items in a different order are not equal.
        return other.Items.SequenceEqual(Items);
    }
    public override int GetHashCode()
    {
        // The sum ignores order, which is consistent with Equals because equal lists have equal
        // sums; unchecked lets the sum wrap instead of throwing.
        return Items.Aggregate(0, (sum, fii) => unchecked(sum + fii.GetHashCode()));
    }
    public static bool operator ==(ProjectItemList a, ProjectItemList b)
    {
        // Cast to object so the null check does not call this operator again.
        if ((object)a == null)
            return (object)b == null;
        return a.Equals(b);
    }
    public static bool operator !=(ProjectItemList a, ProjectItemList b)
    {
        return !(a == b);
    }

    #endregion

    #region Helpers
    /// <summary>
    /// Gets the path names of the current input file of <paramref name="chainIndex"/> ipi file.
    /// </summary>
    public string[] GetChain(int chainIndex)
    {
        if (chainIndex < 0 || chainIndex >= Items.Count)
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194560734));

        var inputName = Items[chainIndex].InputProjectPathname;

        // Only items before chainIndex are searched, since only they can have produced its input.
        return GetInputsOutOf(inputName, chainIndex);
    }

    /// <summary>
    /// Gets all input to generate the <paramref name="path"/>.
    /// </summary>
    public string[] GetChain(string path)
    {
        // Searching from Items.Count means every item in the chain is considered.
        return GetInputsOutOf(path, Items.Count);
    }

    /// <summary>
    /// Gets the inputs out of.
    /// </summary>
    /// <param name="path">The path name.</param>
    /// <param name="start">the position from which to search backward.</param>
    /// <returns></returns>
    string[] GetInputsOutOf(string path, int start)
    {
        var files = GetActualInput(path, start);
        return GetInputsRecursively(files, start);
    }

    /// <summary>
    /// Gets the actual input of <paramref name="path"/>.
    /// </summary>
    /// <param name="path">The path name.</param>
    /// <param name="start">the position from which to search backward.</param>
    /// <returns></returns>
    string GetActualInput(string path, int start)
    {
        // search backward to see if the path appears as output previously
        string fthis = path;
        // Walks back toward the first item, replacing the path each time it matches an earlier
        // output. For example, if A produces B and B produces C, C resolves to A.
        for (int i = start - 1; i >= 0; i--)
        {
            if (string.Equals(fthis, Items[i].GetOutputFullPathname(), StringComparison.InvariantCultureIgnoreCase))
                fthis = Items[i].InputProjectPathname;
        }
        return fthis;
    }

    /// <summary>
    /// Gets all inputs that affect the new output.
    /// </summary>
    /// <param name="newOutputFile">The new output file.</param>
    /// <param name="start">The start index.</param>
    string[] GetInputsRecursively(string newOutputFile, int start)
    {
        // Forward pass: any item whose input is already in the set adds its output, so files
        // derived from derived files are caught in one pass in chain order.
        var allInputs = new List<string> { newOutputFile };

        for (int i = 0; i < start; i++)
        {
            // search forward to see if the outpout of the ith chain may affect this new output
            var intputi = Items[i].InputProjectPathname;
            if (allInputs.Contains(intputi, StringComparer.InvariantCultureIgnoreCase))
            {
                var outputi = Items[i].GetOutputFullPathname();
                if (!allInputs.Contains(outputi, StringComparer.InvariantCultureIgnoreCase))
                    allInputs.Add(outputi);
            }
        }

        return allInputs.ToArray();
    }

    #endregion
}
