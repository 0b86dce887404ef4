/*
 * Defines a closed set of measurement units. Each unit pairs a UnitType with the BoneMetric kind
 * it measures and three display strings fetched from ResourceStrings4 by integer key. Because the
 * constructor is private, the seventeen static instances declared below are the only ones, so
 * units can be compared by reference. Static lists group those instances by metric kind, and
 * FindByName and FindByKind search the full list to map an enum name or value back to its shared
 * instance. Static initializers run in textual order, so the instances must be declared before the
 * lists that collect them.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Instances cannot change from outside: each field is set once through a private setter in the
/// constructor and is otherwise only read.
/// </summary>
public sealed class MeasurementUnit
    {
        /// <summary>
        /// Identifies the unit. FindByName, FindByKind and ToString all key on this value, and each
        /// enum value appears on exactly one static instance.
        /// </summary>
        private MeasurementUnit.UnitType unitKind;

        private string title;

        private string label;

        private string symbol;

        /// <summary>
        /// The bone quantity the unit measures. It agrees with the category list the instance sits
        /// in; for example, MeterUnit is Coordinate and belongs to lengthUnits.
        /// </summary>
        private BoneMetric.BoneMetricType metricKind;

        /// <summary>
        /// Only called by the static field initializers below. The three strings are stored as
        /// given, with no null check.
        /// </summary>
        private MeasurementUnit(MeasurementUnit.UnitType unitKind, BoneMetric.BoneMetricType metricKind, string title, string label, string symbol) {
            SetUnitKind(unitKind);
            SetMetricKind(metricKind);
            Title = title;
            SetLabel(label);
            SetSymbol(symbol);
        }

        /// <summary>
        /// Display text comes from ResourceStrings4 when the type is initialized, passed in the
        /// order title, label, symbol to match the constructor's parameters.
        /// </summary>
        public static MeasurementUnit FootUnit = new MeasurementUnit(MeasurementUnit.UnitType.Foot, BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(563256685), ResourceStrings4.GetString(563256678), ResourceStrings4.GetString(563256689));

        public static MeasurementUnit InchUnit = new MeasurementUnit(MeasurementUnit.UnitType.Inch, BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(563256650), ResourceStrings4.GetString(563256647), ResourceStrings4.GetString(563256670));

        public static MeasurementUnit MeterUnit = new MeasurementUnit(MeasurementUnit.UnitType.Meter, BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(563256621), ResourceStrings4.GetString(563256633), ResourceStrings4.GetString(563256625));

        public static MeasurementUnit CentimeterUnit = new MeasurementUnit(MeasurementUnit.UnitType.Centimeter, BoneMetric.BoneMetricType.Coordinate, ResourceStrings4.GetString(563256588), ResourceStrings4.GetString(563256607), ResourceStrings4.GetString(563256598));

        public static MeasurementUnit MilePerHourUnit = new MeasurementUnit(MeasurementUnit.UnitType.MilePerHour, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(563256824), ResourceStrings4.GetString(563256780), ResourceStrings4.GetString(563256774));

        public static MeasurementUnit FootPerSecondUnit = new MeasurementUnit(MeasurementUnit.UnitType.FootPerSecond, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(563256749), ResourceStrings4.GetString(563256755), ResourceStrings4.GetString(563256716));

        public static MeasurementUnit MeterPerSecondUnit = new MeasurementUnit(MeasurementUnit.UnitType.MeterPerSecond, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(563256722), ResourceStrings4.GetString(563253883), ResourceStrings4.GetString(563253877));

        public static MeasurementUnit CentimeterPerSecondUnit = new MeasurementUnit(MeasurementUnit.UnitType.CentimeterPerSecond, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(563253853), ResourceStrings4.GetString(563253817), ResourceStrings4.GetString(563253810));

        public static MeasurementUnit KilometerPerHourUnit = new MeasurementUnit(MeasurementUnit.UnitType.KilometerPerHour, BoneMetric.BoneMetricType.Velocity, ResourceStrings4.GetString(563253777), ResourceStrings4.GetString(563254008), ResourceStrings4.GetString(563254005));

        public static MeasurementUnit FootPerSecond2Unit = new MeasurementUnit(MeasurementUnit.UnitType.FootPerSecond2, BoneMetric.BoneMetricType.Acceleration, ResourceStrings4.GetString(563253983), ResourceStrings4.GetString(563253944), ResourceStrings4.GetString(563253943));

        public static MeasurementUnit MeterPerSecond2Unit = new MeasurementUnit(MeasurementUnit.UnitType.MeterPerSecond2, BoneMetric.BoneMetricType.Acceleration, ResourceStrings4.GetString(563253909), ResourceStrings4.GetString(563254129), ResourceStrings4.GetString(563254093));

        public static MeasurementUnit RadianUnit = new MeasurementUnit(MeasurementUnit.UnitType.Radian, BoneMetric.BoneMetricType.EulerAngle, ResourceStrings4.GetString(563254061), ResourceStrings4.GetString(563254072), ResourceStrings4.GetString(563254066));

        public static MeasurementUnit DegreeUnit = new MeasurementUnit(MeasurementUnit.UnitType.Degree, BoneMetric.BoneMetricType.EulerAngle, ResourceStrings4.GetString(563254016), ResourceStrings4.GetString(563254047), ResourceStrings4.GetString(563254249));

        public static MeasurementUnit RadianPerSecondUnit = new MeasurementUnit(MeasurementUnit.UnitType.RadianPerSecond, BoneMetric.BoneMetricType.AngularVelocity, ResourceStrings4.GetString(563254247), ResourceStrings4.GetString(563254223), ResourceStrings4.GetString(563254235));

        public static MeasurementUnit DegreePerSecondUnit = new MeasurementUnit(MeasurementUnit.UnitType.DegreePerSecond, BoneMetric.BoneMetricType.AngularVelocity, ResourceStrings4.GetString(563254178), ResourceStrings4.GetString(563254154), ResourceStrings4.GetString(563254150));

        public static MeasurementUnit RadianPerSecond2Unit = new MeasurementUnit(MeasurementUnit.UnitType.RadianPerSecond2, BoneMetric.BoneMetricType.AngularAcceleration, ResourceStrings4.GetString(563253345), ResourceStrings4.GetString(563253324), ResourceStrings4.GetString(563253338));

        public static MeasurementUnit DegreePerSecond2Unit = new MeasurementUnit(MeasurementUnit.UnitType.DegreePerSecond2, BoneMetric.BoneMetricType.AngularAcceleration, ResourceStrings4.GetString(563253304), ResourceStrings4.GetString(563253255), ResourceStrings4.GetString(563253269));

        /// <summary>
        /// Holds every instance once, so the first match in FindByKind is the only match. Its order
        /// differs from the enum's (Radian before Degree, DegreePerSecond2 before
        /// RadianPerSecond2). That only matters to code that iterates the list, since lookups
        /// compare values rather than positions.
        /// </summary>
        private static readonly List<MeasurementUnit> allUnits = new List<MeasurementUnit> { FootUnit, InchUnit, MeterUnit, CentimeterUnit, MilePerHourUnit, FootPerSecondUnit, MeterPerSecondUnit, CentimeterPerSecondUnit, KilometerPerHourUnit, FootPerSecond2Unit, MeterPerSecond2Unit, RadianUnit, DegreeUnit, RadianPerSecondUnit, DegreePerSecondUnit, DegreePerSecond2Unit, RadianPerSecond2Unit };

        /// <summary>
        /// The category lists reference the same instances as allUnits. Each holds only units whose
        /// metricKind matches its category. A new unit has to appear in allUnits to be found by
        /// lookup, and in one of these lists to be listed by category.
        /// </summary>
        private static readonly List<MeasurementUnit> lengthUnits = new List<MeasurementUnit> { FootUnit, InchUnit, MeterUnit, CentimeterUnit };

        private static readonly List<MeasurementUnit> velocityUnits = new List<MeasurementUnit> { MilePerHourUnit, FootPerSecondUnit, MeterPerSecondUnit, CentimeterPerSecondUnit, KilometerPerHourUnit };

        private static readonly List<MeasurementUnit> accelerationUnits = new List<MeasurementUnit> { FootPerSecond2Unit, MeterPerSecond2Unit };

        private static readonly List<MeasurementUnit> angleUnits = new List<MeasurementUnit> { RadianUnit, DegreeUnit };

        private static readonly List<MeasurementUnit> angularVelocityUnits = new List<MeasurementUnit> { RadianPerSecondUnit, DegreePerSecondUnit };

        private static readonly List<MeasurementUnit> angularAccelerationUnits = new List<MeasurementUnit> { RadianPerSecond2Unit, DegreePerSecond2Unit };

        /// <summary>
        /// Values are implicit, counting from Foot = 0 to DegreePerSecond2 = 16, so Degree is 11
        /// and Radian is 12. FindByName also accepts these numbers as text.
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

        /// <summary>
        /// Reads unitKind through a local alias of this. The other getters follow the same pattern
        /// and have no side effects.
        /// </summary>
        public MeasurementUnit.UnitType GetUnitKind()
        {
            var unit = this;

            MeasurementUnit.UnitType result;
            result = (unit.unitKind);

            return result;
        }

        private void SetUnitKind(MeasurementUnit.UnitType value)
        {
            unitKind = value;
        }

        public string Title { get { var unit = this; string result; result = (unit.title); return result; } private set { title = value; } }

        public string GetLabel()
        {
            var unit = this;

            string result;
            result = (unit.label);

            return result;
        }

        private void SetLabel(string value)
        {
            label = value;
        }

        public string GetSymbol()
        {
            var unit = this;

            string result;
            result = (unit.symbol);

            return result;
        }

        private void SetSymbol(string value)
        {
            symbol = value;
        }

        public BoneMetric.BoneMetricType GetMetricKind()
        {
            var unit = this;

            BoneMetric.BoneMetricType result;
            result = (unit.metricKind);

            return result;
        }

        private void SetMetricKind(BoneMetric.BoneMetricType value)
        {
            metricKind = value;
        }

        /// <summary>
        /// Returns the enum name, for example "MeterPerSecond" for MeterPerSecondUnit, which
        /// FindByName parses back to the same instance.
        /// </summary>
        public override string ToString()
        {
            return GetUnitKind().ToString();
        }

        /// <summary>
        /// Parses name case-insensitively with Enum.Parse, so "meter" and "METER" both give Meter
        /// and return MeterUnit. A numeric string such as "2" also parses, to Meter. An
        /// out-of-range number like "99" parses to an undefined value that matches no unit, so the
        /// method returns null. Null input throws ArgumentNullException, and empty or unknown names
        /// throw ArgumentException, before the loop runs.
        /// </summary>
        public static MeasurementUnit FindByName(string name)
        {
            MeasurementUnit unit = default(MeasurementUnit);

            MeasurementUnit.UnitType kind;
            kind = ((MeasurementUnit.UnitType) Enum.Parse(typeof(MeasurementUnit.UnitType), name, true));

            // Linear scan over the shared list; the match returned is the shared instance itself.
            foreach (MeasurementUnit candidate in allUnits)
            {
                unit = candidate;

                if (unit.GetUnitKind() == kind) return unit;
            }

            return null;
        }

        /// <summary>
        /// Same scan as FindByName, but it takes the enum directly, so it does no parsing and
        /// throws nothing. A value outside the declared ones, such as (UnitType)20, falls through
        /// and returns null.
        /// </summary>
        public static MeasurementUnit FindByKind(MeasurementUnit.UnitType kind)
        {
            MeasurementUnit found = default(MeasurementUnit), unit = default(MeasurementUnit);

            foreach (MeasurementUnit candidate in GetAllUnits())
            {
                unit = candidate;

                if (unit.GetUnitKind() == kind)
                {
                    found = unit;

                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the shared list itself rather than a copy. A caller that adds or removes items
        /// changes what FindByName and FindByKind search for every later caller.
        /// </summary>
        public static List<MeasurementUnit> GetAllUnits()
        {
            return allUnits;
        }

        /// <summary>
        /// Each category property hands out its shared list in the same way GetAllUnits does, so
        /// changes made through one caller are seen by all.
        /// </summary>
        public static List<MeasurementUnit> LengthUnits { get { return lengthUnits; } }

        public static List<MeasurementUnit> VelocityUnits { get { return velocityUnits; } }

        public static List<MeasurementUnit> AccelerationUnits { get { return accelerationUnits; } }

        public static List<MeasurementUnit> AngleUnits { get { return angleUnits; } }

        public static List<MeasurementUnit> AngularVelocityUnits { get { return angularVelocityUnits; } }

        public static List<MeasurementUnit> AngularAccelerationUnits { get { return angularAccelerationUnits; } }
    }
