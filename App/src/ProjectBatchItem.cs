/*
 * Holds one batch job: its input and output project paths, the chosen document, frame range,
 * custom limits and run status. It converts the job to name/value text and back. ToString emits
 * one FormatEntry per field. TryParse splits the text on '\n' and folds prefixed continuation
 * lines back onto their entry with JoinContinuationLines. It then splits each entry at its
 * separator and converts the value with a typed parser, and the result is accepted only if IsValid
 * holds. Equality and hashing treat paths case-insensitively and treat a null path or message as
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using cytaRia;
using evveTix.Batch.Model;

/// <summary>
///   Represents a batch item.
/// </summary>
/// <remarks>
///   <para>
///     When <see cref="InputProjectPathname"/> and <see cref="OutputProjectPathname"/> are not empty,
///     and <see cref="OutputProjectPathname"/> is not a full pathname,
///     <see cref="GetOutputFullPathname"/> can be used to get an absolute path to the output project file.
///   </para>
/// </remarks>
internal sealed class ProjectBatchItem : IEquatable<ProjectBatchItem>
{
    #region Fields

    private string inputProjectPathname;
    private string outputProjectPathname;
    private INamedItem document;
    private int initialFrame;
    private int startFrame;
    private int endFrame;

    /// <summary>
    /// Public and read-only, but its contents can still change; ParseLimits fills it. Equality
    /// compares it in order, hashing sums it, and IsValid checks each element.
    /// </summary>
    public readonly IList<StoreKey> customLimits = new List<StoreKey>();

    private BatchItemStatus status;
    private string message;
    private DateTime startTime;
    private DateTime endTime;

    /// <summary>
    /// Numbers and times are written and parsed with the invariant culture, so text round-trips
    /// whatever the user's locale is.
    /// </summary>
    private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

    #endregion

    #region Public Properties
    /// <summary>
    ///   Gets a full pathname to the input project file.
    /// </summary>
    public string InputProjectPathname {get { return inputProjectPathname; } set { inputProjectPathname = value; } }
    /// <summary>
    ///   Gets a possibly relative pathname to the output project file.
    /// </summary>
    /// <remarks>
    ///   When this value is an empty string or <b>null</b>,
    ///   <see cref="GetOutputFullPathname"/> returns <see cref="InputProjectPathname"/>.
    /// </remarks>
    public string OutputProjectPathname {get { return outputProjectPathname; } set { outputProjectPathname = value; } }
    /// <summary>
    ///   Gets the document.
    /// </summary>
    public INamedItem GetDocument()
    {
        return document;
    }
    public void SetDocument(INamedItem value)
    {
        document = value;
    }
    /// <summary>
    ///   Gets the initial frame of the optimization range.
    /// </summary>
    public int InitialFrame { get { return initialFrame; } set { initialFrame = value; } }
    /// <summary>
    ///   Gets the start frame to apply necessary processes.
    /// </summary>
    public int GetStartFrame()
    {
        return startFrame;
    }
    public void SetStartFrame(int value)
    {
        startFrame = value;
    }

    /// <summary>
    ///   Gets the end frame to apply necessary processes.
    /// </summary>
    public int GetEndFrame()
    {
        return endFrame;
    }
    public void SetEndFrame(int value)
    {
        endFrame = value;
    }

    /// <summary>
    ///   Gets a status.
    /// </summary>
    public BatchItemStatus Status { get { return status; } set { status = value; } }
    /// <summary>
    ///   Gets a message text.
    /// </summary>
    public string Message { get { return message; } set { message = value; } }
    /// <summary>
    ///   Gets the start time.
    /// </summary>
    public DateTime GetStartTime()
    {
        return startTime;
    }
    public void SetStartTime(DateTime value)
    {
        startTime = value;
    }
    /// <summary>
    ///   Gets the end time.
    /// </summary>
    public DateTime GetEndTime()
    {
        return endTime;
    }
    public void SetEndTime(DateTime value)
    {
        endTime = value;
    }
    #endregion

    #region IEquatable Members

    /// <summary>
    ///   Indicates whether this instance is valid.
    /// </summary>
    public bool IsValid
    {
        get
        {
            // Check whether a valid extension is used.
            ProjectFileTypes2 ext = GetDocument() != null && GetDocument().IsEnabled() ? ProjectFileTypes2.CalibrationProjectTypes : ProjectFileTypes2.ActionProjectTypes;

            // Every condition must hold. The extension set is the calibration types when the
            // document exists and is enabled, and the action types otherwise. The output path is
            // first resolved through GetOutputFullPathname. The document must be in the catalog,
            // and 0 <= StartFrame <= EndFrame. Each limit must pass IsValidLimit, and Status must
            // be a defined enum value rather than an arbitrary cast integer.
            return
                PathUtils.IsValidFullPathname(InputProjectPathname) &&
                ext.IsMatchExtension(InputProjectPathname) &&
                PathUtils.IsValidFullPathname(GetOutputFullPathname()) &&
                ext.IsMatchExtension(GetOutputFullPathname()) &&
                GetDocument() != null &&
                ActionCatalog.AllItems.Contains(GetDocument()) &&
                GetStartFrame() >= 0 &&
                GetEndFrame() >= GetStartFrame() &&
                InitialFrame >= 0 &&
                customLimits.All(IsValidLimit) &&
                Enum.IsDefined(typeof(BatchItemStatus), Status);
        }
    }

    /// <summary>
    ///   Gets the absolute output project pathname.
    /// </summary>
    public string GetOutputFullPathname()
    {
        // Examples: an empty output gives the input path itself; input /work/a.prj with output
        // b.prj gives /work/b.prj. If the output is already absolute, Path.Combine returns it
        // unchanged.
        if (string.IsNullOrEmpty(OutputProjectPathname))
            return InputProjectPathname;
        // GetDirectoryName can return null for a root path, so the Combine call falls back to an
        // empty directory.
        string directory = string.IsNullOrEmpty(InputProjectPathname) ? string.Empty : Path.GetDirectoryName(InputProjectPathname);
        return Path.Combine(directory ?? string.Empty, OutputProjectPathname);
    }

    /// <summary>
    ///   Indicates whether the full input and output pathnames match.
    /// </summary>
    public bool IsInPlace()
    {
        return
            string.Equals(InputProjectPathname, GetOutputFullPathname(),
                          StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    ///   Converts this instance to a string representation.
    /// </summary>
    public override string ToString()
    {
        // Entries are written in a fixed order, but TryParse matches them by name, so their order
        // in the text does not matter when parsing.
        StringBuilder result = new StringBuilder();
        
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560707), InputProjectPathname));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560680), OutputProjectPathname));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560668), GetDocument()));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560641), GetStartFrame()));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560619), GetEndFrame()));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560567), InitialFrame));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560548), customLimits));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560531), Status));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194560518), Message));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194561016), GetStartTime()));
        result.Append(FormatEntry(ResourceStrings4.GetString(-194561004), GetEndTime()));

        return result.ToString();
    }

    /// <summary>
    /// Null name or value becomes empty. A value containing '\n' is sent to the list overload, so
    /// each of its lines becomes a continuation line and the text survives a round trip.
    /// </summary>
    private static string FormatEntry(string name, string value)
    {
        name = name ?? string.Empty;
        value = value ?? string.Empty;
        if (value.Contains('\n'))
        {
            return FormatEntry(name, value.Split('\n'));
        }
        return name + ResourceStrings4.GetString(-194560962) + value + ResourceStrings4.GetString(-194560952);
    }
    private static string FormatEntry(String name, int value)
    {
        return FormatEntry(name, value.ToString(InvariantCulture));
    }
    private static string FormatEntry(String name, DateTime value)
    {
        return FormatEntry(name, value.ToString(ResourceStrings4.GetString(-194560960), InvariantCulture));
    }
    /// <summary>
    /// Writes a header line for the name, then one line per item, each starting with the
    /// continuation prefix and ending with the terminator. An empty list produces only the header.
    /// </summary>
    private static string FormatEntry(string name, IList<string> value)
    {
        StringBuilder result = new StringBuilder();
        result.Append(name + ResourceStrings4.GetString(-194560900));
        foreach (string v in value)
        {
            result.Append(ResourceStrings4.GetString(-194560905) + (v ?? string.Empty) + ResourceStrings4.GetString(-194560952));
        }
        return result.ToString();
    }
    /// <summary>
    /// Null keys are written as empty lines rather than being dropped, so the item count is kept.
    /// </summary>
    private static string FormatEntry(String name, IList<StoreKey> value)
    {
        return FormatEntry(name, value.Select(x => x == null ? string.Empty : x.ToString()).ToList());
    }
    private static string FormatEntry(string name, object value)
    {
        return FormatEntry(name, value == null ? string.Empty : value.ToString());
    }

    /// <summary>
    ///   Converts the specified text to a batch item instance.
    /// </summary>
    public static bool TryParse(string text, out ProjectBatchItem result)
    {
        // Returns false for null or empty text. For other text, result holds the parsed item even
        // when it fails IsValid and the method returns false.
        result = null;
        if (!string.IsNullOrEmpty(text))
        {
            string[] lines = JoinContinuationLines(text.Split('\n'));
            result = new ProjectBatchItem();
            foreach (string line in lines)
            {
                string name, value;
                // Lines without the separator are skipped, and unknown names are ignored. If a
                // name repeats, the last value wins, except for limits, which accumulate.
                if (!TrySplitEntry(line, out name, out value) || name == null)
                    continue;
                if (name == ResourceStrings4.GetString(-194560707))
                    result.InputProjectPathname = value;
                else if (name == ResourceStrings4.GetString(-194560680))
                    result.OutputProjectPathname = value;
                else if (name == ResourceStrings4.GetString(-194560668))
                {
                    INamedItem item;
                    // A document name not found in the catalog leaves the document null, which
                    // makes IsValid fail.
                    if (ActionCatalog.TryFindItem(value, out item))
                        result.SetDocument(item);
                }
                else if (name == ResourceStrings4.GetString(-194560641))
                    result.SetStartFrame(ParseInt(value));
                else if (name == ResourceStrings4.GetString(-194560619))
                    result.SetEndFrame(ParseInt(value));
                else if (name == ResourceStrings4.GetString(-194560567))
                    result.InitialFrame = ParseInt(value);
                else if (name == ResourceStrings4.GetString(-194560548))
                    ParseLimits(result.customLimits, value);
                else if (name == ResourceStrings4.GetString(-194560531))
                    result.Status = ParseStatus(value);
                else if (name == ResourceStrings4.GetString(-194560518))
                    result.Message = value;
                else if (name == ResourceStrings4.GetString(-194561016))
                    result.SetStartTime(ParseTime(value));
                else if (name == ResourceStrings4.GetString(-194561004))
                    result.SetEndTime(ParseTime(value));
            }
        }
        return result != null && result.IsValid;
    }

    /// <summary>
    /// Takes lines L, P1, P2, where P1 and P2 start with the continuation prefix. It drops the
    /// first character of each prefixed line and returns one line: L, the rest of P1, the
    /// terminator string, then the rest of P2. A prefixed line with nothing before it is kept as
    /// its own line, and null lines are dropped.
    /// </summary>
    private static string[] JoinContinuationLines(string[] lines)
    {
        if (lines == null) return null;
        List<string> results = new List<string>();
        bool isFirstContinuation = true;
        foreach (string line in lines)
        {
            if (line == null)
                continue;
            if (line.StartsWith(ResourceStrings4.GetString(-194560905)) && results.Count > 0)
            {
                int last = results.Count - 1;
                results[last] = results[last] + (isFirstContinuation ? string.Empty : ResourceStrings4.GetString(-194560952)) + line.Substring(1);
                isFirstContinuation = false;
            }
            else
            {
                results.Add(line);
                isFirstContinuation = true;
            }
        }
        return results.ToArray();
    }

    /// <summary>
    /// Each '\n'-separated piece that StoreKey.TryParse accepts is appended; pieces it rejects are
    /// silently dropped.
    /// </summary>
    private static void ParseLimits(IList<StoreKey> dest, string text)
    {
        if (text == null)
            return;
        foreach (string line in text.Split('\n'))
        {
            StoreKey limits;
            if (StoreKey.TryParse(line, out limits))
                dest.Add(limits);
        }
    }

    private static bool TrySplitEntry(string line, out string name, out string value)
    {
        if (line != null)
        {
            int index = line.IndexOf(ResourceStrings4.GetString(-194560962));
            if (index >= 0)
            {
                name = line.Substring(0, index);
                // The name is everything before the first separator; the value starts three
                // characters after it, the length the separator is taken to have.
                value = line.Substring(index + 3);
                return true;
            }
        }
        name = null;
        value = null;
        return false;
    }
    /// <summary>
    /// Unparsable or null text gives 0, because TryParse sets its output to 0 on failure.
    /// </summary>
    private static int ParseInt(String text)
    {
        int value = 0;
        Int32.TryParse(text, NumberStyles.Integer, InvariantCulture, out value);
        return value;
    }
    /// <summary>
    /// Unparsable text gives default(DateTime); times without zone information are read as local
    /// time.
    /// </summary>
    private static DateTime ParseTime(String text)
    {
        DateTime result = default(DateTime);
        DateTime.TryParseExact(text, ResourceStrings4.GetString(-194560960), InvariantCulture,
                               DateTimeStyles.AssumeLocal, out result);
        return result;
    }
    /// <summary>
    /// Null or unknown names fall back to the default status. Numeric strings also parse, even to
    /// undefined values, which IsValid then rejects with Enum.IsDefined.
    /// </summary>
    private static BatchItemStatus ParseStatus(String text)
    {
        try { return (BatchItemStatus)Enum.Parse(typeof(BatchItemStatus), text); }
        catch (Exception)
        {
            return default(BatchItemStatus);
        }
    }
    /// <summary>
    ///   Indicates whether this instance and a specified object are equal.
    /// </summary>
    public override bool Equals(Object obj)
    {
        return Equals(obj as ProjectBatchItem);
    }
    /// <summary>
    ///   Indicates whether this instance and a specified object are equal.
    /// </summary>
    public bool Equals(ProjectBatchItem obj)
    {
        if ((object)obj == null)
            {return false;}
        // The input path is compared first, case-insensitively and with null as empty; the
        // remaining fields are checked only if it matches.
        if ((string.Equals(
            (obj.InputProjectPathname == null ? String.Empty : obj.InputProjectPathname),
            (InputProjectPathname == null ? String.Empty : InputProjectPathname),
            StringComparison.InvariantCultureIgnoreCase)))
        {
            // The output is compared as a resolved full path. The document is compared by
            // reference, limits element by element in order, and a null message counts as equal to
            // an empty one.
            if ((string.Equals(
                        obj.GetOutputFullPathname() ?? string.Empty,
                        GetOutputFullPathname() ?? string.Empty,
                        StringComparison.InvariantCultureIgnoreCase)) &&
                obj.InitialFrame == InitialFrame &&
                obj.GetStartFrame() == GetStartFrame() &&
                obj.GetEndFrame() == GetEndFrame() &&
                obj.GetDocument() == GetDocument() &&
                obj.customLimits.SequenceEqual(customLimits) &&
                obj.Status == Status &&
                (obj.Message == null ? string.Empty : obj.Message)==(Message == null ? String.Empty :Message) &&
                obj.GetStartTime() == GetStartTime() &&
                obj.GetEndTime() == GetEndTime())
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    ///   Returns the hash code for this instance.
    /// </summary>
    public override int GetHashCode()
    {
        // The parts are combined with XOR. Paths are lowercased first, so items that are equal
        // apart from letter case still hash alike. Limit hashes are summed without overflow
        // checks, so equal sequences always give the same value.
        int result =
            (InputProjectPathname == null ? String.Empty : InputProjectPathname).ToLowerInvariant().GetHashCode() ^
            (GetOutputFullPathname() == null ? string.Empty : GetOutputFullPathname()).ToLowerInvariant().GetHashCode() ^
            InitialFrame ^
            GetStartFrame() ^
            GetEndFrame() ^
            (GetDocument() != null ? GetDocument().GetHashCode() : default(int)) ^
            customLimits.Aggregate(0, (h, x) => unchecked(h + x.GetHashCode())) ^
            (int)Status ^
            (Message == null ? string.Empty : Message).GetHashCode() ^
            GetStartTime().GetHashCode() ^
            GetEndTime().GetHashCode();
        return result;
    }

    /// <summary>
    ///   Indicates whether two instances are equal.
    /// </summary>
    public static bool operator ==(ProjectBatchItem v1, ProjectBatchItem v2)
    {
        // Two nulls are equal, a null and a non-null are not, and otherwise comparison goes
        // through Equals.
        if((object)v1==null) return (object)v2==null;
        return v1.Equals(v2);
    }
    /// <summary>
    ///   Indicates whether two instances are not equal.
    /// </summary>
    public static bool operator !=(ProjectBatchItem v1, ProjectBatchItem v2)
    {
        return !(v1 == v2);
    }
    #endregion

    /// <summary>
    /// A limit is valid only when it is non-null, its formatter is one of the known settings, and
    /// that formatter accepts the current document.
    /// </summary>
    private bool IsValidLimit(StoreKey v)
    {
        return v != null && SettingsBindings.AllSettings.Contains(v.Formatter) && v.Formatter.Accepts(GetDocument());
    }
}
