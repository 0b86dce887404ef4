/*
 * Defines a fixed catalogue of measurement units: each instance pairs one UnitType value with the
 * BoneMetrics.BoneMetricType group it belongs to, a title string, a display symbol and a longer
 * description. The instances live in public static fields and are gathered at type initialization
 * into one full list and six per-group lists. Lookups by enum name or by UnitType scan the full
 * list. ToString gives back the enum name, so FromName(unit.ToString()) returns the same instance.
 */
using System.Collections.Generic;

/// <summary>
/// Instances are built only by the private constructor inside this class, so the static fields
/// below hold the only Unit objects that exist.
/// </summary>
public sealed class Unit
{
    /// <summary>
    /// Has 17 members, and each is used by exactly one of the static Unit fields, so both lookup
    /// methods find a match for every named member.
    /// </summary>
    public enum UnitType
    {
        Foot,
        Inch,
        Meter,
        Centimeter,
        MilePerHour,
        FootPerSecond,
        MeterPerSecond,
        CentimeterPerSecond,
        KilometerPerHour,
        FootPerSecond2,
        MeterPerSecond2,
        Degree,
        Radian,
        RadianPerSecond,
        DegreePerSecond,
        RadianPerSecond2,
        DegreePerSecond2
    }

    /**********************************************************************
     * Unit names in 'Coordinate unit' group
     **********************************************************************/
    public static Unit Foot = new Unit(UnitType.Foot, BoneMetrics.BoneMetricType.Coordinate, 
        "mUnitName_Meter", "Foot", "Foot");
    /// <summary>
    /// All four length units, including Foot above, share the same title string, as do the units of
    /// each other group, so Title alone cannot tell units of one group apart; use GetUnitType or
    /// GetSymbol for that.
    /// </summary>
    public static Unit Inch = new Unit(UnitType.Inch, BoneMetrics.BoneMetricType.Coordinate, 
        "mUnitName_Meter", "Inch", "Inch");
    /// <summary>
    /// The field is named Meter2 but carries UnitType.Meter, so FromName("Meter") returns this
    /// instance.
    /// </summary>
    public static Unit Meter2 = new Unit(UnitType.Meter, BoneMetrics.BoneMetricType.Coordinate, 
        "mUnitName_Meter", "Meter", "Meter");
    public static Unit Centimeter = new Unit(UnitType.Centimeter, BoneMetrics.BoneMetricType.Coordinate, 
        "mUnitName_Meter", "Centimeter", "Centimeter");

    /**********************************************************************
     * Unit names in 'Velocity unit' group
     **********************************************************************/
    public static Unit MilePerHour2 = new Unit(UnitType.MilePerHour, BoneMetrics.BoneMetricType.Velocity, 
        "mUnitName_MilePerHour", "mph", "Mile/Hour");
    public static Unit FootPerSecond3 = new Unit(UnitType.FootPerSecond, BoneMetrics.BoneMetricType.Velocity, 
        "mUnitName_MilePerHour", "ft/s", "Foot/Second");
    public static Unit MeterPerSecond = new Unit(UnitType.MeterPerSecond, BoneMetrics.BoneMetricType.Velocity, 
        "mUnitName_MilePerHour", "m/s", "Meter/Second");
    public static Unit CentimeterPerSecond = new Unit(UnitType.CentimeterPerSecond, BoneMetrics.BoneMetricType.Velocity, 
        "mUnitName_MilePerHour", "cm/s", "Centimeter/Second");
    public static Unit KilometerPerHour2 = new Unit(UnitType.KilometerPerHour, BoneMetrics.BoneMetricType.Velocity, 
        "mUnitName_MilePerHour", "km/h", "Kilometer/Hour");

    /**********************************************************************
     * Unit names in 'Acceleration unit' group
     **********************************************************************/
    public static Unit FootPerSecond2 = new Unit(UnitType.FootPerSecond2, BoneMetrics.BoneMetricType.Acceleration, 
        "mUnitName_MeterPerSecond2_feet", "ft/s²", "Foot/Square second");
    public static Unit MeterPerSecondSquared = new Unit(UnitType.MeterPerSecond2, BoneMetrics.BoneMetricType.Acceleration, 
        "mUnitName_MeterPerSecond2_feet", "m/s²", "Meter/Square second");
    /**********************************************************************
     * Unit names in 'Euler angle unit' group
     **********************************************************************/
    public static Unit Radian2 = new Unit(UnitType.Radian, BoneMetrics.BoneMetricType.EulerAngle, 
        "mUnitName_Radian", "Radian", "Radian");
    public static Unit Degree = new Unit(UnitType.Degree, BoneMetrics.BoneMetricType.EulerAngle, 
        "mUnitName_Radian", "Degree", "Degree");
    /**********************************************************************
     * Unit names in 'Angular velocity unit' group
     **********************************************************************/
    public static Unit RadianPerSecond = new Unit(UnitType.RadianPerSecond, BoneMetrics.BoneMetricType.AngularVelocity, 
        "mUnitName_RadianPerSecond", "rad/s", "Radian/Second");
    public static Unit DegreePerSecond = new Unit(UnitType.DegreePerSecond, BoneMetrics.BoneMetricType.AngularVelocity, 
        "mUnitName_RadianPerSecond", "°/s", "Degree/Second");
    /**********************************************************************
     * Unit names in 'Angular acceleration unit' group
     **********************************************************************/
    public static Unit RadianPerSecond2 = new Unit(UnitType.RadianPerSecond2, BoneMetrics.BoneMetricType.AngularAcceleration, 
        "mUnitName_RadianPerSecond2", "rad/s²", "Radian/Square second");
    public static Unit DegreePerSecondSquared = new Unit(UnitType.DegreePerSecond2, BoneMetrics.BoneMetricType.AngularAcceleration, 
        "mUnitName_RadianPerSecond2", "°/s²", "Degree/Square second");

    /**********************************************************************
     * Private fields
     **********************************************************************/
    private UnitType mUnitType;
    private string mTitle;
    private string mSymbol;
    private string mDescription;
    /// <summary>
    /// Group key of the unit; it matches the per-group list the unit is placed in below.
    /// </summary>
    private BoneMetrics.BoneMetricType mMetricType;

    /**********************************************************************
     * All available units array
     **********************************************************************/
    private static readonly List<Unit> mAllMetricUnits = new List<Unit>()
    {
        Foot, Inch, Meter2, Centimeter, MilePerHour2, FootPerSecond3, 
        MeterPerSecond, CentimeterPerSecond,  KilometerPerHour2,
        FootPerSecond2, MeterPerSecondSquared, Radian2, Degree,
        RadianPerSecond, DegreePerSecond, DegreePerSecondSquared, RadianPerSecond2
    };
    /// <summary>
    /// Static initializers run in textual order, so these lists, like the full list above, must
    /// stay below the unit fields; moved above them, they would be filled with nulls.
    /// </summary>
    private static readonly List<Unit> mAllCoordinateUnits = new List<Unit>()
    {
        Foot, Inch, Meter2, Centimeter
    };
    /// <summary>
    /// Each list stores the references the fields held at type initialization; assigning a new
    /// value to one of the public static fields later does not change any list.
    /// </summary>
    private static readonly List<Unit> mAllVelocityUnits = new List<Unit>()
    {
        MilePerHour2, FootPerSecond3, MeterPerSecond, CentimeterPerSecond, KilometerPerHour2
    };
    private static readonly List<Unit> mAllAccelerationUnits = new List<Unit>()
    {
        FootPerSecond2, MeterPerSecondSquared
    };
    private static readonly List<Unit> mAllEulerUnits = new List<Unit>()
    {
        Radian2, Degree
    };
    private static readonly List<Unit> mAllAngularVelocityUnits = new List<Unit>()
    {
        RadianPerSecond, DegreePerSecond
    };
    private static readonly List<Unit> mAllAngularAccelerationUnits = new List<Unit>()
    {
        RadianPerSecond2, DegreePerSecondSquared
    };


    /**********************************************************************
     * Constructor & getter
     **********************************************************************/
    private Unit(UnitType type, BoneMetrics.BoneMetricType metric, string title, string symbol, string description)
    {
        SetUnitType(type);
        SetMetricType(metric);
        this.Title = title;
        SetSymbol(symbol);
        SetDescription(description);
    }

    public UnitType GetUnitType()
    {
        return this.mUnitType;
    }
    private void SetUnitType(UnitType type)
    {
        this.mUnitType = type;
    }
    public string Title
    {
        get { return this.mTitle; }
        private set { this.mTitle = value; }
    }
    public string GetSymbol()
    {
        return this.mSymbol;
    }
    private void SetSymbol(string symbol)
    {
        this.mSymbol = symbol;
    }
    public string GetDescription()
    {
        return this.mDescription;
    }
    private void SetDescription(string description)
    {
        this.mDescription = description;
    }
    public BoneMetrics.BoneMetricType GetMetricType()
    {
        return this.mMetricType;
    }
    private void SetMetricType(BoneMetrics.BoneMetricType type)
    {
        this.mMetricType = type;
    }
    public override string ToString()
    {
        // Returns the enum name, e.g. "MeterPerSecond2" for MeterPerSecondSquared, not the symbol
        // or description; FromName accepts this string back.
        return GetUnitType().ToString();
    }

    public static Unit FromName(string unit)
    {
        Unit ret = null;
        // Parsing ignores case, so "meterpersecond2" resolves to UnitType.MeterPerSecond2; a null
        // string throws ArgumentNullException and an unknown name throws ArgumentException rather
        // than yielding null, while a numeric string such as "99" parses to an unnamed value,
        // matches no unit and ends in the null return.
        UnitType unitType = (UnitType)System.Enum.Parse(typeof(UnitType), unit, true);
        // Linear scan of the full list; since each UnitType has one unit, the first match is the
        // only one.
        foreach (Unit curUnit in mAllMetricUnits)
        {
            ret = curUnit;
            if (ret.GetUnitType() == unitType)
            {
                return ret;
            }
        }
        return null;
    }
    public static Unit FindByUnitType(UnitType type)
    {
        Unit foundNode = null;
        // Same scan as FromName but on an already typed value, reached through GetAllUnits; a
        // value outside the enum's named members gives null.
        foreach (Unit curNode in GetAllUnits())
        {
            foundNode = curNode;
            if (foundNode.GetUnitType() == type)
            {
                return foundNode;
            }
        }
        return null;
    }
    public static List<Unit> GetAllUnits()
    {
        // Returns the shared list itself, not a copy, so a caller's Add or Remove changes what
        // every later lookup sees.
        return mAllMetricUnits;
    }
    /**********************************************************************
     * Accessor to each unit groups
     **********************************************************************/
    public static List<Unit> Lengths
    {
        // Like GetAllUnits, each group accessor hands out its shared list instance.
        get { return mAllCoordinateUnits; }
    }
    public static List<Unit> Velocities
    {
        get { return mAllVelocityUnits; }
    }
    public static List<Unit> Accelerations
    {
        get { return mAllAccelerationUnits; }
    }
    public static List<Unit> Angles
    {
        get { return mAllEulerUnits; }
    }
    public static List<Unit> AngularVelocities
    {
        get { return mAllAngularVelocityUnits; }
    }
    public static List<Unit> AngularAccelerations
    {
        get { return mAllAngularAccelerationUnits; }
    }
}
