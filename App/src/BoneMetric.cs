/// <summary>
/// Pairs one kind of bone measurement with the unit its values are recorded in, and answers
/// questions about that kind from four static tables keyed by the enum: a display title, a default
/// unit, a component count and the component names. The tables are filled once in the static
/// constructor and only read afterwards. Instances never change after construction because both
/// setters are private. The title table also works backwards, so ParseMetricType can map a title
/// back to its enum value.
/// </summary>
public sealed class BoneMetric {
    private BoneMetric.BoneMetricType metricType;
    private MeasurementUnit record;
    private static readonly System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, string> Titles;
    /// <summary>
    /// Quaternion and RotationMatrix map to null here. The checking constructor uses that null to
    /// refuse an explicit unit for those two kinds.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, MeasurementUnit> DefaultRecords;
    /// <summary>
    /// Each count must equal the length of the matching list in ComponentNames, because
    /// GetComponentName checks its index against the count but reads from the list.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, int> ComponentCounts;
    private static readonly System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, System.Collections.Generic.List<string>> ComponentNames;
    /// <summary>
    /// Accepts a unit only when the kind has a default unit and the unit reports the same kind. A
    /// null metricRecord fails at GetMetricKind with a NullReferenceException rather than the
    /// ApplicationException.
    /// </summary>
    public BoneMetric(BoneMetric.BoneMetricType type, MeasurementUnit metricRecord) {
        SetMetricType(type);
        // This rejects Quaternion and RotationMatrix. Those two kinds can only be built through
        // the single-argument constructor.
        if (DefaultRecords[type] == null) {
            throw new System.ApplicationException(ResourceStrings4.GetString(-194558942) + Titles[type] + ResourceStrings4.GetString(-194558907));
        }
        // A unit of a different kind is refused. For example, a degree unit passed with Coordinate
        // throws here before any unit is stored.
        if (metricRecord.GetMetricKind() != type) {
            throw new System.ApplicationException(ResourceStrings4.GetString(-194558865) + metricRecord.Title + ResourceStrings4.GetString(-194558859) + Titles[type]);
        }
        SetRecord(metricRecord);
    }
    /// <summary>
    /// Uses the table default for the unit. For Quaternion and RotationMatrix that default is null,
    /// so GetRecord returns null for those kinds.
    /// </summary>
    public BoneMetric(BoneMetric.BoneMetricType type) {
        SetMetricType(type);
        SetRecord(DefaultRecords[type]);
    }
    /// <summary>
    /// Every enum member is added to all four tables. A member missing from any table would make
    /// Title, GetComponentCount or GetComponentName throw KeyNotFoundException for that kind.
    /// </summary>
    static BoneMetric() {
        System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, string> titles = new System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, string>();
        titles.Add(BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(-194558820));
        titles.Add(BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(-194558803));
        titles.Add(BoneMetric.BoneMetricType.Acceleration, ResourceStrings4.GetString(-194558788));
        titles.Add(BoneMetric.BoneMetricType.EulerAngle, ResourceStrings4.GetString(-194558769));
        titles.Add(BoneMetric.BoneMetricType.AngularVelocity, ResourceStrings4.GetString(-194558768));
        titles.Add(BoneMetric.BoneMetricType.AngularAcceleration, ResourceStrings4.GetString(-194558746));
        titles.Add(BoneMetric.BoneMetricType.Quaternion, ResourceStrings4.GetString(-194558208));
        titles.Add(BoneMetric.BoneMetricType.RotationMatrix, ResourceStrings4.GetString(-194558191));
        Titles = titles;
        System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, MeasurementUnit> records = new System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, MeasurementUnit>();
        records.Add(BoneMetric.BoneMetricType.Coordinate, MeasurementUnit.MeterUnit);
        records.Add(BoneMetric.BoneMetricType.Velocity, MeasurementUnit.MeterPerSecondUnit);
        records.Add(BoneMetric.BoneMetricType.Acceleration, MeasurementUnit.MeterPerSecond2Unit);
        records.Add(BoneMetric.BoneMetricType.EulerAngle, MeasurementUnit.DegreeUnit);
        records.Add(BoneMetric.BoneMetricType.AngularVelocity, MeasurementUnit.DegreePerSecondUnit);
        records.Add(BoneMetric.BoneMetricType.AngularAcceleration, MeasurementUnit.DegreePerSecond2Unit);
        records.Add(BoneMetric.BoneMetricType.Quaternion, null);
        records.Add(BoneMetric.BoneMetricType.RotationMatrix, null);
        DefaultRecords = records;
        System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, int> counts = new System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, int>();
        counts.Add(BoneMetric.BoneMetricType.Coordinate, 3);
        counts.Add(BoneMetric.BoneMetricType.Velocity, 3);
        counts.Add(BoneMetric.BoneMetricType.Acceleration, 3);
        counts.Add(BoneMetric.BoneMetricType.EulerAngle, 3);
        counts.Add(BoneMetric.BoneMetricType.AngularVelocity, 3);
        counts.Add(BoneMetric.BoneMetricType.AngularAcceleration, 3);
        // A quaternion has four components.
        counts.Add(BoneMetric.BoneMetricType.Quaternion, 4);
        // Nine is one per cell of a 3 by 3 matrix, matching the nine names below.
        counts.Add(BoneMetric.BoneMetricType.RotationMatrix, 9);
        ComponentCounts = counts;
        System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, System.Collections.Generic.List<string>> names = new System.Collections.Generic.Dictionary<BoneMetric.BoneMetricType, System.Collections.Generic.List<string>>();
        names.Add(BoneMetric.BoneMetricType.Coordinate, new System.Collections.Generic.List<string>(){ResourceStrings4.GetString(-194557866), ResourceStrings4.GetString(-194558170), ResourceStrings4.GetString(-194558146)});
        names.Add(BoneMetric.BoneMetricType.Velocity, new System.Collections.Generic.List<string>(){ResourceStrings4.GetString(-194558154), ResourceStrings4.GetString(-194558129), ResourceStrings4.GetString(-194558120)});
        names.Add(BoneMetric.BoneMetricType.Acceleration, new System.Collections.Generic.List<string>(){ResourceStrings4.GetString(-194558127), ResourceStrings4.GetString(-194558102), ResourceStrings4.GetString(-194558109)});
        names.Add(BoneMetric.BoneMetricType.EulerAngle, new System.Collections.Generic.List<string>(){ResourceStrings4.GetString(-194558084), ResourceStrings4.GetString(-194558091), ResourceStrings4.GetString(-194558066)});
        names.Add(BoneMetric.BoneMetricType.AngularVelocity, new System.Collections.Generic.List<string>(){ResourceStrings4.GetString(-194558073), ResourceStrings4.GetString(-194558064), ResourceStrings4.GetString(-194558039)});
        names.Add(BoneMetric.BoneMetricType.AngularAcceleration, new System.Collections.Generic.List<string>(){ResourceStrings4.GetString(-194558046), ResourceStrings4.GetString(-194558021), ResourceStrings4.GetString(-194558028)});
        names.Add(BoneMetric.BoneMetricType.Quaternion, new System.Collections.Generic.List<string>(){ResourceStrings4.GetString(-194566027), ResourceStrings4.GetString(-194558003), ResourceStrings4.GetString(-194558011), ResourceStrings4.GetString(-194557987)});
        names.Add(BoneMetric.BoneMetricType.RotationMatrix, new System.Collections.Generic.List<string>(){ResourceStrings4.GetString(-194557995), ResourceStrings4.GetString(-194557969), ResourceStrings4.GetString(-194557959), ResourceStrings4.GetString(-194557965), ResourceStrings4.GetString(-194558451), ResourceStrings4.GetString(-194558457), ResourceStrings4.GetString(-194558447), ResourceStrings4.GetString(-194558421), ResourceStrings4.GetString(-194558427)});
        ComponentNames = names;
    }
    public BoneMetric.BoneMetricType GetMetricType() {
        return metricType;
    }
    private void SetMetricType(BoneMetric.BoneMetricType type) {
        metricType = type;
    }
    /// <summary>
    /// Only Quaternion and RotationMatrix return false. Every other value returns true, including a
    /// cast integer that names no member.
    /// </summary>
    public static bool IsVectorType(BoneMetric.BoneMetricType type) {
        if (type == BoneMetric.BoneMetricType.Quaternion || type == BoneMetric.BoneMetricType.RotationMatrix) {
            return false;
        }
        return true;
    }
    public bool IsCurrentVector() {
        return IsVectorType(GetMetricType());
    }
    public MeasurementUnit GetRecord() {
        return record;
    }
    private void SetRecord(MeasurementUnit metricRecord) {
        record = metricRecord;
    }
    public string Title {
        get {
            return Titles[GetMetricType()];
        }
    }
    public override string ToString() {
        return Title;
    }
    public int GetComponentCount() {
        return ComponentCounts[GetMetricType()];
    }
    /// <summary>
    /// Valid indices run from zero to one less than the count. For a Quaternion the count is 4, so
    /// index 3 returns the last name and index 4 throws.
    /// </summary>
    public string GetComponentName(int index) {
        if (index < 0 || index >= GetComponentCount()) {
            throw new System.ApplicationException(ResourceStrings4.GetString(-194558401));
        }
        return ComponentNames[GetMetricType()][index];
    }
    /// <summary>
    /// Scans the titles with string ==, which is an ordinal, case-sensitive comparison. The first
    /// entry whose title matches returns its key. A title that matches nothing throws rather than
    /// returning a fallback.
    /// </summary>
    public static BoneMetric.BoneMetricType ParseMetricType(string title) {
        foreach (System.Collections.Generic.KeyValuePair<BoneMetric.BoneMetricType, string> entry in Titles) {
            if (entry.Value == title) {
                return entry.Key;
            }
        }
        throw new System.ApplicationException(ResourceStrings4.GetString(-194558375) + title + ResourceStrings4.GetString(-194558356));
    }
    /// <summary>
    /// The integer values act only as dictionary keys here. A new member needs entries in all four
    /// static tables and, if it has no vector form, a case in IsVectorType.
    /// </summary>
    public enum BoneMetricType : int {
        Coordinate = 0,
        Velocity = 1,
        Acceleration = 2,
        EulerAngle = 3,
        AngularVelocity = 4,
        AngularAcceleration = 5,
        Quaternion = 6,
        RotationMatrix = 7,
    }
}
