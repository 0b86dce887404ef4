/*
 * Presents one ProjectBatchItem to the user interface as read-only text, flags and colors. Every
 * property except the position flags reads the wrapped item at call time, so a change to the
 * item's status or message shows up on the next read. The constructor fixes the item's place in
 * the list, which yields HasPrevious and IsLast. The three color properties each map the item's
 * status through their own switch to a palette and fall back to a fixed color for any status they
 * do not list.
 */
using cytaRia;

using evveTix.Batch.Model;

using System;
using System.Text;
using System.Windows.Media;

public sealed class BatchItemView
{
    private readonly ProjectBatchItem item;
    private int currentFrame;
    private bool hasPrevious;
    private bool isLast;

    /// <summary>
    /// Requires a non-null item and an index in the range 0 to count-1; with count 0 every index is
    /// rejected. The position flags are computed here once and never recomputed.
    /// </summary>
    internal BatchItemView(ProjectBatchItem item, int index, int count)
    {
        if (item == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567529));
        }
        if (index < 0 || index >= count)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194567518));
        }
        this.item = item;
        SetCurrentFrame(index);
        HasPrevious = index != 0;
        // IsLast is true only for the final item; with count 5, indices 0 to 3 give
        // false and index 4 gives true.
        IsLast = index == count - 1;
    }

    public int CurrentFrame()
    {
        return currentFrame;
    }

    private void SetCurrentFrame(int value)
    {
        currentFrame = value;
    }

    public bool HasPrevious
    {
        get { return hasPrevious; }
        private set { hasPrevious = value; }
    }

    public bool IsLast
    {
        get { return isLast; }
        private set { isLast = value; }
    }

    public string InputDirectory
    {
        // Only the last path segment is returned, through ToFileName, so a path ending in a
        // separator gives an empty string.
        get { return ToFileName(InputProjectPathname); }
    }

    public string InputProjectPathname
    {
        get { return item.InputProjectPathname; }
    }

    public string OutputDirectory
    {
        get { return ToFileName(OutputProjectPathname); }
    }

    public string OutputProjectPathname
    {
        get { return item.GetOutputFullPathname(); }
    }

    public string ItemId
    {
        // Upper-casing with the invariant culture makes the identifier the same on every machine
        // locale.
        get { return item.GetDocument().ToString().ToUpperInvariant(); }
    }

    public string HistoryText
    {
        get
        {
            // The first line is the document's text and each entry of customLimits adds one
            // prefixed line; an empty collection yields only the first line, and AppendLine leaves
            // the result ending in a newline.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(item.GetDocument().ToString());
            foreach (StoreKey key in item.customLimits)
            {
                builder.AppendLine(ResourceStrings4.GetString(-194567491) + key.ToString());
            }
            return builder.ToString();
        }
    }

    public int FrameCount
    {
        get { return item.GetStartFrame(); }
    }

    public int StartFrame
    {
        get { return item.GetEndFrame(); }
    }

    public int InitialFrame
    {
        get { return item.InitialFrame; }
    }

    public bool IsEditable
    {
        // Only the Done status locks the item; None, Error and Canceled all stay editable.
        get { return !(item.Status == BatchItemStatus.Done); }
    }

    public bool HasStatus
    {
        get { return item.Status != BatchItemStatus.None; }
    }

    public string Status
    {
        get { return EnumExtensions.GetDescription(item.Status); }
    }

    public Color StatusColor
    {
        get
        {
            // None maps to Transparent, so no status mark is drawn; any status not listed here
            // falls back to Black.
            switch (item.Status)
            {
                case BatchItemStatus.None:
                    return Colors.Transparent;
                case BatchItemStatus.Done:
                    return Colors.DarkGreen;
                case BatchItemStatus.Error:
                    return Colors.DarkRed;
                case BatchItemStatus.Canceled:
                    return Colors.DarkMagenta;
            }
            return Colors.Black;
        }
    }

    public Color BackgroundColor
    {
        get
        {
            // Each status keeps 255 in the channels of its hue and 249 in the rest, giving a faint
            // tint; for example, Error gives (255, 249, 249).
            switch (item.Status)
            {
                case BatchItemStatus.None:
                    return Color.FromRgb(249, 249, 255);
                case BatchItemStatus.Done:
                    return Color.FromRgb(249, 255, 249);
                case BatchItemStatus.Error:
                    return Color.FromRgb(255, 249, 249);
                case BatchItemStatus.Canceled:
                    return Color.FromRgb(255, 249, 255);
            }
            return Colors.White;
        }
    }

    public Color BorderColor
    {
        get
        {
            // The same scheme as the background with 239 in place of 249, so the border is
            // slightly stronger than the fill; any unlisted status gives LightYellow.
            switch (item.Status)
            {
                case BatchItemStatus.None:
                    return Color.FromRgb(239, 239, 255);
                case BatchItemStatus.Done:
                    return Color.FromRgb(239, 255, 239);
                case BatchItemStatus.Error:
                    return Color.FromRgb(255, 239, 239);
                case BatchItemStatus.Canceled:
                    return Color.FromRgb(255, 239, 255);
            }
            return Colors.LightYellow;
        }
    }

    public bool HasMessage
    {
        get
        {
            // An item with status None is never flagged as having a message, even though Message
            // would still return its text.
            if (item.Status == BatchItemStatus.None)
            {
                return false;
            }
            return !string.IsNullOrEmpty(item.Message);
        }
    }

    public string Message
    {
        get
        {
            // An empty message is turned into null, so callers see a single "no message" value.
            if (string.IsNullOrEmpty(item.Message))
            {
                return null;
            }
            return item.Message;
        }
    }

    public string Date
    {
        get { return item.GetStartTime().ToString(ResourceStrings4.GetString(-194567478)); }
    }

    public string LastModified
    {
        get { return item.GetStartTime().ToString(ResourceStrings4.GetString(-194567486)); }
    }

    public string Created
    {
        get { return item.GetEndTime().ToString(ResourceStrings4.GetString(-194567486)); }
    }

    public static string ToFileName(string path)
    {
        // Null and empty paths are returned unchanged instead of being passed to Path.GetFileName.
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }
        return System.IO.Path.GetFileName(path);
    }
}
