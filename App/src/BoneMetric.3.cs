/*
 * Describes one kind of per-bone measurement chosen from a fixed set, using static tables that
 * give each kind a display title, a unit dimension, a component count and component labels.
 * Instance methods read the stored kind and look it up in these tables, so every kind needs an
 * entry in each table or the lookups throw KeyNotFoundException. ParseMetricType turns a display
 * title back into its kind.
 */
using System;
using System.Collections.Generic;

public sealed class BoneMetric
{
    /// <summary>
    /// Each member must also be added to every static table below, since the lookups index them
    /// directly.
    /// </summary>
    public enum BoneMetricType
    {
        Coordinate,
        Velocity,
        Acceleration,
        EulerAngle,
        AngularVelocity,
        AngularAcceleration,
        Quaternion,
        RotationMatrix
    }
    private static readonly Dictionary<BoneMetricType, string> _titles = new Dictionary<BoneMetricType, string>
    {
        { BoneMetricType.Coordinate, "Coordinate" },
        { BoneMetricType.Velocity, "Velocity" },
        { BoneMetricType.Acceleration, "Acceleration" },
        { BoneMetricType.EulerAngle, "Euler Angle" },
        { BoneMetricType.AngularVelocity, "Angular Velocity" },
        { BoneMetricType.AngularAcceleration, "Angular Acceleration" },
        { BoneMetricType.Quaternion, "Quaternion" },
        { BoneMetricType.RotationMatrix, "Rotation Matrix" },
    };

    /// <summary>
    /// Quaternion and RotationMatrix map to null, so these two kinds have no unit dimension.
    /// </summary>
    private static readonly Dictionary<BoneMetricType, AxisSettings.UnitDimension> _unitDimensions = new Dictionary<BoneMetricType, AxisSettings.UnitDimension>
    {
        { BoneMetricType.Coordinate, AxisSettings.UnitDimension.Distance },
        { BoneMetricType.Velocity, AxisSettings.UnitDimension.Velocity },
        { BoneMetricType.Acceleration, AxisSettings.UnitDimension.Acceleration },
        { BoneMetricType.EulerAngle, AxisSettings.UnitDimension.Euler },
        { BoneMetricType.AngularVelocity, AxisSettings.UnitDimension.AngularVelocity },
        { BoneMetricType.AngularAcceleration, AxisSettings.UnitDimension.AngularAcceleration },
        { BoneMetricType.Quaternion, null },
        { BoneMetricType.RotationMatrix, null }
    };

    private static readonly Dictionary<BoneMetricType, int> _dimensions = new Dictionary<BoneMetricType, int>
    {
        { BoneMetricType.Coordinate, 3 },
        { BoneMetricType.Velocity, 3 },
        { BoneMetricType.Acceleration, 3 },
        { BoneMetricType.EulerAngle, 3 },
        { BoneMetricType.AngularVelocity, 3 },
        { BoneMetricType.AngularAcceleration, 3 },
        { BoneMetricType.Quaternion, 4 },
        { BoneMetricType.RotationMatrix, 9 }
    };

    /// <summary>
    /// Each list's length must equal the count in _dimensions, because GetComponentName checks the
    /// index against that count before reading this list.
    /// </summary>
    private static readonly Dictionary<BoneMetricType, List<string>> _dimensionLabels = new Dictionary<BoneMetricType, List<string>>
    {
        {
            BoneMetricType.Coordinate,
            new List<string>() { "X", "Y", "Z" }
        },
        {
            BoneMetricType.Velocity,
            new List<string>() { "X", "Y", "Z" }
        },
        {
            BoneMetricType.Acceleration,
            new List<string>() { "X", "Y", "Z" }
        },
        {
            BoneMetricType.EulerAngle,
            new List<string>() { "Yaw", "Pitch", "Roll" }
        },
        {
            BoneMetricType.AngularVelocity,
            new List<string>() { "Yaw", "Pitch", "Roll" }
        },
        {
            BoneMetricType.AngularAcceleration,
            new List<string>() { "Yaw", "Pitch", "Roll" }
        },
        {
            BoneMetricType.Quaternion,
            new List<string>() { "X", "Y", "Z", "W", }
        },
        {
            BoneMetricType.RotationMatrix,
            new List<string>() { "0", "3", "6", "1", "4", "7", "2", "5", "8" }
        }
    };

    /// <summary>
    /// Until SetType is called this holds the enum default, Coordinate.
    /// </summary>
    private BoneMetricType mBoneMetricType;

    public BoneMetricType GetMetricType()
    {
        return mBoneMetricType;
    }

    private void SetType(BoneMetricType type)
    {
        mBoneMetricType = type;
    }

    /// <summary>
    /// Only Quaternion and RotationMatrix return false, so any new kind returns true unless it is
    /// added to the false cases.
    /// </summary>
    public static bool HasThreeComponents(BoneMetricType type)
    {
        switch (type)
        {
            case BoneMetricType.Quaternion:
            case BoneMetricType.RotationMatrix:
                return false;
            default:
                return true;
        }
    }

    public bool HasCurrentThreeComponents()
    {
        return HasThreeComponents(GetMetricType());
    }

    private AxisSettings.UnitDimension mUnitDimension;

    public AxisSettings.UnitDimension GetReader()
    {
        return mUnitDimension;
    }
    private void SetUnitDimension(AxisSettings.UnitDimension type)
    {
        mUnitDimension = type;
    }

    public string Title => _titles[GetMetricType()];

    public override string ToString()
    {
        return Title;
    }
    public int GetComponentCount()
    {
        return _dimensions[GetMetricType()];
    }

    /// <summary>
    /// Throws ApplicationException for an index outside the range from zero to the component count
    /// minus one. For example, Quaternion index 3 gives "W" and index 4 throws.
    /// </summary>
    public string GetComponentName(int index)
    {
        if ((index < 0) || (index >= GetComponentCount()))
            throw new ApplicationException("Index out of bounds");
        return _dimensionLabels[GetMetricType()][index];
    }

    /// <summary>
    /// Does a linear, case-sensitive search of the display titles, so "Euler Angle" matches but
    /// "EulerAngle" does not.
    /// </summary>
    public static BoneMetricType ParseMetricType(string title)
    {
        foreach(var pair in _titles)
        {
            if (pair.Value == title)
            {
                var type = pair.Key;
                return type;
            }
        }
        // Reached when no title matches, including a null title, since no table value is null.
        throw new ApplicationException("BoneMetricType.BoneMetricFromTitle: Could not find type corrensponding to title " + title);
    }

}
