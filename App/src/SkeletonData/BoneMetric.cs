/*
 * Describes a per-bone measurement kind and pairs it with an analysis channel. Four static tables,
 * filled once in the static constructor and keyed by BoneMetricType, give each type its display
 * title, default channel, component count and component labels. An instance stores only its type
 * and channel and answers every other query by looking up its type in those tables. The tables
 * must stay in step: every enum value needs an entry in each, and each label list must be as long
 * as its component count, or GetLabel and the lookups fail.
 */
using System;
using System.Collections.Generic;

namespace SkeletonData
{
    internal enum SmallNumber
    {
        /// <summary>
        /// Two onward count up from One, so the values run 1 through 6.
        /// </summary>
        One = 1,
        Two,
        Three,
        Four,
        Five,
        Six
    }
}

public sealed class BoneMetric
{
    /// <summary>
    /// Display titles, also the text ParseMetricType matches against and what ToString returns.
    /// </summary>
    private static readonly Dictionary<BoneMetricType, string> metricTitles;

    /// <summary>
    /// Default channel per type; Quaternion and RotationMatrix map to null, which the
    /// analyzer-taking constructor rejects.
    /// </summary>
    private static readonly Dictionary<BoneMetricType, BoneChannel> metricChannels;

    private static readonly Dictionary<BoneMetricType, int> componentCounts;

    /// <summary>
    /// Labels are indexed by component position; their length has to match componentCounts for the
    /// same type.
    /// </summary>
    private static readonly Dictionary<BoneMetricType, List<string>> componentLabels;

    private BoneMetricType metricType;

    private BoneChannel channel;

    public BoneMetric(BoneMetricType typeId, BoneChannel analyzer)
    {
        SetMetricType(typeId);
        // Types without a default channel are refused before the supplied analyzer is examined, so
        // a Quaternion or RotationMatrix metric can never be built this way.
        if (metricChannels[typeId] == null)
        {
            throw new ApplicationException("No analyzer present for metric type " + metricTitles[typeId] + ".");
        }
        // The analyzer is accepted only when its aawb() result equals typeId.
        if (analyzer.aawb() != typeId)
        {
            throw new ApplicationException("The metric analyzer " + analyzer.Title + " does not pertain to metric type " + metricTitles[typeId]);
        }
        SetChannel(analyzer);
    }

    public BoneMetric(BoneMetricType typeId)
    {
        SetMetricType(typeId);
        // No check here: for Quaternion and RotationMatrix the stored channel is null, so callers
        // of GetChannel must allow for that.
        SetChannel(metricChannels[typeId]);
    }

    public BoneMetricType GetMetricType()
    {
        BoneMetric metric = this;

        return metric.metricType;
    }

    private void SetMetricType(BoneMetricType typeId)
    {
        metricType = typeId;
    }

    public static bool IsVectorMetric(BoneMetricType metricType)
    {
        // The two types rejected here are the ones with 4 and 9 components and no default channel;
        // every other type has three components.
        if (metricType == BoneMetricType.Quaternion || metricType == BoneMetricType.RotationMatrix)
        {
            return false;
        }
        return true;
    }

    public bool IsCurrentVector()
    {
        return IsVectorMetric(GetMetricType());
    }

    public BoneChannel GetChannel()
    {
        return channel;
    }

    private void SetChannel(BoneChannel analyzer)
    {
        channel = analyzer;
    }

    public string Title
    {
        get
        {
            return metricTitles[GetMetricType()];
        }
    }

    public override string ToString()
    {
        return Title;
    }

    /// <summary>
    /// Comes from the shared table, so every instance of a type reports the same count: 3, or 4 for
    /// Quaternion, or 9 for RotationMatrix.
    /// </summary>
    public int ComponentCount()
    {
        return componentCounts[GetMetricType()];
    }

    public string GetLabel(int index)
    {
        // Index is checked against the count table; for example RotationMatrix has 9 components,
        // so 0 to 8 pass and 9 throws ApplicationException.
        if (index < 0 || index >= ComponentCount())
        {
            throw new ApplicationException("Bone component index is out of range.");
        }
        // Rotation matrix labels go row by row, so index 4 gives "Item 22".
        return componentLabels[GetMetricType()][index];
    }

    public static BoneMetricType ParseMetricType(string metricName)
    {
        // Matches the display title exactly and case-sensitively, so "Euler Angle" parses while
        // "EulerAngle" or "euler angle" falls through to the exception.
        foreach (KeyValuePair<BoneMetricType, string> item in metricTitles)
        {
            if (item.Value == metricName)
            {
                return item.Key;
            }
        }
        throw new ApplicationException("The bone metric " + metricName + " could not be found.");
    }

    static BoneMetric()
    {
        // Both locals get their real lists assigned further down before the label table is built.
        List<string> list = default(List<string>);
        List<string> list2 = default(List<string>);
        metricTitles = new Dictionary<BoneMetricType, string>
        {
            {
                BoneMetricType.Coordinate,
                "Coordinate"
            },
            {
                BoneMetricType.Velocity,
                "Velocity"
            },
            {
                BoneMetricType.Acceleration,
                "Acceleration"
            },
            {
                BoneMetricType.EulerAngle,
                "Euler Angle"
            },
            {
                BoneMetricType.AngularVelocity,
                "Angular Velocity"
            },
            {
                BoneMetricType.AngularAcceleration,
                "Angular Acceleration"
            },
            {
                BoneMetricType.Quaternion,
                "Quaternion"
            },
            {
                BoneMetricType.RotationMatrix,
                "Rotation Matrix"
            }
        };
        metricChannels = new Dictionary<BoneMetricType, BoneChannel>
        {
            {
                BoneMetricType.Coordinate,
                BoneChannel.aaus
            },
            {
                BoneMetricType.Velocity,
                BoneChannel.aauw
            },
            {
                BoneMetricType.Acceleration,
                BoneChannel.aavb
            },
            {
                BoneMetricType.EulerAngle,
                BoneChannel.aavd
            },
            {
                BoneMetricType.AngularVelocity,
                BoneChannel.aavf
            },
            {
                BoneMetricType.AngularAcceleration,
                BoneChannel.aavh
            },
            {
                BoneMetricType.Quaternion,
                null
            },
            {
                BoneMetricType.RotationMatrix,
                null
            }
        };
        componentCounts = new Dictionary<BoneMetricType, int>
        {
            {
                BoneMetricType.Coordinate,
                3
            },
            {
                BoneMetricType.Velocity,
                3
            },
            {
                BoneMetricType.Acceleration,
                3
            },
            {
                BoneMetricType.EulerAngle,
                3
            },
            {
                BoneMetricType.AngularVelocity,
                3
            },
            {
                BoneMetricType.AngularAcceleration,
                3
            },
            {
                BoneMetricType.Quaternion,
                4
            },
            {
                BoneMetricType.RotationMatrix,
                9
            }
        };
        BoneMetricType boneMetricType = BoneMetricType.Coordinate;
        List<string> list3 = new List<string>();
        list3.Add("X");
        list3.Add("Y");
        list3.Add("Z");
        list = list3;
        BoneMetricType boneMetricType2 = BoneMetricType.Velocity;
        List<string> list4 = new List<string>();
        list4.Add("Velocity X");
        list4.Add("Velocity Y");
        list4.Add("Velocity Z");
        BoneMetricType boneMetricType3 = BoneMetricType.Acceleration;
        List<string> list5 = new List<string>();
        list5.Add("Acceleration X");
        list5.Add("Acceleration Y");
        list5.Add("Acceleration Z");
        BoneMetricType boneMetricType4 = BoneMetricType.EulerAngle;
        List<string> list6 = new List<string>();
        list6.Add("Euler Angle X");
        list6.Add("Euler Angle Y");
        list6.Add("Euler Angle Z");
        BoneMetricType boneMetricType5 = BoneMetricType.AngularVelocity;
        List<string> list7 = new List<string>();
        list7.Add("Angular Velocity X");
        list7.Add("Angular Velocity Y");
        list7.Add("Angular Velocity Z");
        BoneMetricType boneMetricType6 = BoneMetricType.AngularAcceleration;
        List<string> list8 = new List<string>();
        // These labels abbreviate the title, so they are not the title with X, Y or Z appended.
        list8.Add("Angular Acce. X");
        list8.Add("Angular Acce. Y");
        list8.Add("Angular Acce. Z");
        BoneMetricType boneMetricType7 = BoneMetricType.Quaternion;
        List<string> list9 = new List<string>();
        list9.Add("Quaternion X");
        list9.Add("Quaternion Y");
        list9.Add("Quaternion Z");
        list9.Add("Quaternion W");
        BoneMetricType boneMetricType8 = BoneMetricType.RotationMatrix;
        List<string> list10 = new List<string>();
        list10.Add("Item 11");
        list10.Add("Item 12");
        list10.Add("Item 13");
        list10.Add("Item 21");
        list10.Add("Item 22");
        list10.Add("Item 23");
        list10.Add("Item 31");
        list10.Add("Item 32");
        list10.Add("Item 33");
        list2 = list10;
        // The pairs are added in enum order, each type with the label list built for it just
        // above.
        componentLabels = new Dictionary<BoneMetricType, List<string>>
        {
            {
                boneMetricType,
                list
            },
            {
                boneMetricType2,
                list4
            },
            {
                boneMetricType3,
                list5
            },
            {
                boneMetricType4,
                list6
            },
            {
                boneMetricType5,
                list7
            },
            {
                boneMetricType6,
                list8
            },
            {
                boneMetricType7,
                list9
            },
            {
                boneMetricType8,
                list2
            }
        };
    }

    /// <summary>
    /// Values 0 to 7 are the keys of all four static tables; a new value needs an entry in each
    /// table or lookups on it throw KeyNotFoundException.
    /// </summary>
    public enum BoneMetricType
    {
        Coordinate = 0,
        Velocity = 1,
        Acceleration = 2,
        EulerAngle = 3,
        AngularVelocity = 4,
        AngularAcceleration = 5,
        Quaternion = 6,
        RotationMatrix = 7
    }
}
