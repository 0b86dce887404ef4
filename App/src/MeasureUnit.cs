using System;
using System.Collections.Generic;

/// <summary>
/// Enumeration of unit types and list for target data type (coordinate, velocity, time & acceleration)
/// </summary>
public sealed class MeasureUnit
{
	/// <summary>
	/// Enumeration of unit type
	/// </summary>
	public enum UnitType
	{
		/// <summary>
		/// Members after Foot take implicit sequential values (Inch = 1, Meter = 2, ...
		/// DegreePerSecond2 = 16). Inserting or reordering members changes those numbers, which
		/// also changes what numeric strings passed to ParseUnit resolve to.
		/// </summary>
		Foot = 0,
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
		DegreePerSecond2,
	}

	// member variable
	private UnitType _type;
	private string _title;
	private string _nativeUnit;
	private string _imperialName;
	private BoneMetric.BoneMetricType _targetDataType;

	/// <summary>
	/// constructor
	/// </summary>
	/// <param name="type">Unit type</param>
	/// <param name="targetDataType">target data type</param>
	/// <param name="title">Title</param>
	/// <param name="natvieUnit">Native unit name</param>
	/// <param name="impericalName">Imperial unit name</param>
	private MeasureUnit(UnitType type, BoneMetric.BoneMetricType targetDataType, string title, string natvieUnit, string impericalName)
	{
		// The constructor is private, so the static instances below form the whole catalogue. Only
		// one instance exists per UnitType, so units can be compared by reference.
		SetType(type);
		SetMetricType(targetDataType);
		this.Title = title;
		SetNativeUnit(natvieUnit);
		SetImperialUnit(impericalName);
	}

	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial)
	/// </summary>
	public static MeasureUnit Foot2 = new MeasureUnit(UnitType.Foot, BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(-194558339), ResourceStrings4.GetString(-194558328), ResourceStrings4.GetString(-194558335));
	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial)
	/// </summary>
	public static MeasureUnit Inch2 = new MeasureUnit(UnitType.Inch, BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(-194558308), ResourceStrings4.GetString(-194558313), ResourceStrings4.GetString(-194558304));
	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial)
	/// </summary>
	public static MeasureUnit Meter2 = new MeasureUnit(UnitType.Meter, BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(-194558275), ResourceStrings4.GetString(-194558263), ResourceStrings4.GetString(-194558271));
	public static MeasureUnit Centimeter2 = new MeasureUnit(UnitType.Centimeter, BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(-194558242), ResourceStrings4.GetString(-194558225), ResourceStrings4.GetString(-194558216));

	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial)
	/// </summary>
	public static MeasureUnit MilePerHour2 = new MeasureUnit(UnitType.MilePerHour, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(-194559734), ResourceStrings4.GetString(-194559714), ResourceStrings4.GetString(-194559704));
	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial)
	/// </summary>
	public static MeasureUnit FootPerSecond3 = new MeasureUnit(UnitType.FootPerSecond, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(-194559683), ResourceStrings4.GetString(-194559677), ResourceStrings4.GetString(-194559650));
	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial)
	/// </summary>
	public static MeasureUnit MeterPerSecond3 = new MeasureUnit(UnitType.MeterPerSecond, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(-194559644), ResourceStrings4.GetString(-194559605), ResourceStrings4.GetString(-194559611));
	/// <summary>
	/// The velocity list keeps this declaration order: imperial units first, then metric, then
	/// km/h.
	/// </summary>
	public static MeasureUnit CentimeterPerSecond2 = new MeasureUnit(UnitType.CentimeterPerSecond, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(-194559571), ResourceStrings4.GetString(-194559543), ResourceStrings4.GetString(-194559548));
	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial)
	/// </summary>
	public static MeasureUnit KilometerPerHour2 = new MeasureUnit(UnitType.KilometerPerHour, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(-194559519), ResourceStrings4.GetString(-194559990), ResourceStrings4.GetString(-194559995));

	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial) - Acceleration
	/// </summary>
	public static MeasureUnit FootPerSecondSquared = new MeasureUnit(UnitType.FootPerSecond2, BoneMetric.BoneMetricType.Acceleration, ResourceStrings4.GetString(-194559953), ResourceStrings4.GetString(-194559926), ResourceStrings4.GetString(-194559929));
	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial) - Acceleration
	/// </summary>
	public static MeasureUnit MeterPerSecondSquared = new MeasureUnit(UnitType.MeterPerSecond2, BoneMetric.BoneMetricType.Acceleration, ResourceStrings4.GetString(-194559899), ResourceStrings4.GetString(-194559871), ResourceStrings4.GetString(-194559843));
	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial) - Radian
	/// </summary>
	public static MeasureUnit Radian2 = new MeasureUnit(UnitType.Radian, BoneMetric.BoneMetricType.EulerAngle, ResourceStrings4.GetString(-194559811), ResourceStrings4.GetString(-194559798), ResourceStrings4.GetString(-194559804));
	public static MeasureUnit Degree2 = new MeasureUnit(UnitType.Degree, BoneMetric.BoneMetricType.EulerAngle, ResourceStrings4.GetString(-194559790), ResourceStrings4.GetString(-194559761), ResourceStrings4.GetString(-194559751));

	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial) - Angular velocity
	/// </summary>
	public static MeasureUnit RadianPerSecond = new MeasureUnit(UnitType.RadianPerSecond, BoneMetric.BoneMetricType.AngularVelocity, ResourceStrings4.GetString(-194559753), ResourceStrings4.GetString(-194559201), ResourceStrings4.GetString(-194559189));
	public static MeasureUnit DegreePerSecond = new MeasureUnit(UnitType.DegreePerSecond, BoneMetric.BoneMetricType.AngularVelocity, ResourceStrings4.GetString(-194559180), ResourceStrings4.GetString(-194559140), ResourceStrings4.GetString(-194559128));
	/// <summary>
	/// Minimum unit list for metrics (Native & Imperial) - Angular acceleration
	/// </summary>
	public static MeasureUnit RadianPerSecondSquared = new MeasureUnit(UnitType.RadianPerSecond2, BoneMetric.BoneMetricType.AngularAcceleration, ResourceStrings4.GetString(-194559119), ResourceStrings4.GetString(-194559074), ResourceStrings4.GetString(-194559060));
	/// <summary>
	/// In _units this entry comes before RadianPerSecondSquared, the reverse of the enum order.
	/// GetAllUnits returns them in that listed order.
	/// </summary>
	public static MeasureUnit DegreePerSecondSquared = new MeasureUnit(UnitType.DegreePerSecond2, BoneMetric.BoneMetricType.AngularAcceleration, ResourceStrings4.GetString(-194559030), ResourceStrings4.GetString(-194559017), ResourceStrings4.GetString(-194559003));

	/// <summary>
	/// Static fields are initialized in textual order, so this list and the per-quantity lists
	/// below must stay after the unit fields they name. Moved above them, they would hold nulls.
	/// Each UnitType appears exactly once here, which is what lets the lookups stop at the first
	/// match.
	/// </summary>
	private static readonly List<MeasureUnit> _units = new List<MeasureUnit>{
	Foot2, Inch2, Meter2, Centimeter2, MilePerHour2, FootPerSecond3, MeterPerSecond3, CentimeterPerSecond2,
	KilometerPerHour2, FootPerSecondSquared, MeterPerSecondSquared, Radian2, Degree2, RadianPerSecond, DegreePerSecond,
	DegreePerSecondSquared, RadianPerSecondSquared
	};

	/// <summary>
	/// Static List for Distance Units
	/// </summary>
	private static readonly List<MeasureUnit> _distanceUnits = new List<MeasureUnit>{
	Foot2, Inch2, Meter2, Centimeter2
	};

	/// <summary>
	/// Static List for Velocity Units
	/// </summary>
	private static readonly List<MeasureUnit> _velocityUnits = new List<MeasureUnit>{
	MilePerHour2, FootPerSecond3, MeterPerSecond3, CentimeterPerSecond2, KilometerPerHour2
	};

	/// <summary>
	/// Static List for Acceleration Units
	/// </summary>
	private static readonly List<MeasureUnit> _accelerationUnits = new List<MeasureUnit>{
	FootPerSecondSquared, MeterPerSecondSquared
	};

	/// <summary>
	/// Static List for Euler Angle Units
	/// </summary>
	private static readonly List<MeasureUnit> _eulerAngleUnits = new List<MeasureUnit>{
	Radian2, Degree2
	};

	/// <summary>
	/// Static List for Angular Velocity Units
	/// </summary>
	private static readonly List<MeasureUnit> _angularVelocityUnits = new List<MeasureUnit>{
	RadianPerSecond, DegreePerSecond
	};

	/// <summary>
	/// Static List for Angular Acceleration Units
	/// </summary>
	private static readonly List<MeasureUnit> _angularAccelerationUnits = new List<MeasureUnit>{
	RadianPerSecondSquared, DegreePerSecondSquared
	};

	/// <summary>
	/// This method return UnitType
	/// </summary>
	/// <returns></returns>
	public UnitType GetUnitType()
	{
		return _type;
	}

	/// <summary>
	/// Unit Type
	/// </summary>
	private void SetType(UnitType type)
	{
		this._type = type;
	}

	/// <summary>
	/// Title
	/// </summary>
	public string Title
	{
		get { return _title; }
		private set { _title = value; }
	}

	/// <summary>
	/// This function return native unit for display
	/// </summary>
	public string GetAbbreviation()
	{
		// The value comes from the fourth constructor argument, which is stored as the native unit
		// name.
		return _nativeUnit;
	}

	/// <summary>
	/// This method set native unit
	/// </summary>
	private void SetNativeUnit(string name)
	{
		_nativeUnit = name;
	}

	/// <summary>
	/// This function return imperial unit for display
	/// </summary>
	public string GetSymbol()
	{
		// The value comes from the fifth constructor argument, which is stored as the imperial
		// unit name.
		return _imperialName;
	}

	/// <summary>
	/// This method set imperial unit
	/// </summary>
	private void SetImperialUnit(string name)
	{
		_imperialName = name;
	}

	/// <summary>
	/// This function return target dataType
	/// </summary>
	public BoneMetric.BoneMetricType GetMetricType()
	{
		// This value decides which per-quantity list a unit belongs to. A new unit must also be
		// added to the matching list below and to _units.
		return _targetDataType;
	}

	/// <summary>
	/// This method set target dataType
	/// </summary>
	private void SetMetricType(BoneMetric.BoneMetricType targetDataType)
	{
		_targetDataType = targetDataType;
	}

	public override string ToString()
	{
		// Returns the enum member name, such as "MeterPerSecond", so ParseUnit(unit.ToString())
		// gives back the same instance. The localized Title is not used here.
		return GetUnitType().ToString();
	}
	/// <summary>
	/// This function return measure unit by string
	/// In this function, property return property only.
	/// </summary>
	/// <param name="strUnit">measure unit name - Ex) 'Meter'</param>
	/// <returns>Measure Unit Property</returns>
	public static MeasureUnit ParseUnit(string strUnit)
	{
		MeasureUnit pCurrent = null;
		// Matching ignores case, so "meter" and "METER" both give Meter. A null string throws
		// ArgumentNullException, and an unknown name throws ArgumentException rather than
		// returning null. Enum.Parse also accepts numeric strings: "2" gives Meter, and a number
		// outside the enum, such as "99", parses without error.
		UnitType type = (UnitType)Enum.Parse(typeof(UnitType), strUnit, true);

		// for all member in the list, compare active unit type by passed active unit type
		foreach (var pTarget in _units)
		{
			pCurrent = pTarget;
			if (pCurrent.GetUnitType() == type)
			{
				return pCurrent;
			}
		}

		// Reached only when the parsed value is not one of the declared UnitType members, for
		// example from a numeric string like "99".
		return null;
	}


	/// <summary>
	/// This function return measure unit by unit type
	/// </summary>
	/// <param name="type">unit type</param>
	/// <returns>Measure Unit Property</returns>
	public static MeasureUnit FromUnitType(UnitType type)
	{
		MeasureUnit pCurrent = null;

		// for all member in the list, compare active unit type by passed active unit type
		foreach (var pTarget in GetAllUnits())
		{
			pCurrent = pTarget;
			if (pCurrent.GetUnitType() == type)
			{
				return pCurrent;
			}
		}

		// Reached only for a value cast from an int that no UnitType member has. Every declared
		// member has an entry in the list.
		return null;
	}

	/// <summary>
	/// This function return all units
	/// </summary>
	/// <returns></returns>
	public static List<MeasureUnit> GetAllUnits()
	{
		// This returns the shared list itself, not a copy. Anything a caller adds or removes is
		// seen by ParseUnit, FromUnitType and every other caller.
		return _units;
	}

	/// <summary>
	/// Return Distance Unit List
	/// </summary>
	public static List<MeasureUnit> LengthUnits
	{
		get
		{
			// The shared list is returned, so changes made by a caller affect every later reader
			// of LengthUnits.
			return _distanceUnits;
		}
	}

	/// <summary>
	/// Return Velocity Unit List
	/// </summary>
	public static List<MeasureUnit> VelocityUnits
	{
		get
		{
			return _velocityUnits;
		}
	}

	/// <summary>
	/// Return Acceleration Unit List
	/// </summary>
	public static List<MeasureUnit> AccelerationUnits
	{
		get
		{
			return _accelerationUnits;
		}
	}

	/// <summary>
	/// Return Euler Angle Unit List
	/// </summary>
	public static List<MeasureUnit> AngleUnits
	{
		get
		{
			return _eulerAngleUnits;
		}
	}

	/// <summary>
	/// Return Angular Velocity Unit List
	/// </summary>
	public static List<MeasureUnit> AngularVelocityUnits
	{
		get
		{
			return _angularVelocityUnits;
		}
	}

	/// <summary>
	/// Return Angular Acceleration Unit List
	/// </summary>
	public static List<MeasureUnit> AngularAccelerationUnits
	{
		get
		{
			return _angularAccelerationUnits;
		}
	}
}
