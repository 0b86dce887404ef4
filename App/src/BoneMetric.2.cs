/*
 * Holds one kind of per-bone motion measure, chosen from an enum, together with its JointMetrics
 * value where one exists. Four static tables keyed by the enum give the display title, the
 * matching JointMetrics, the component count and the per-component column names, and the instance
 * members read them through the stored type. Quaternion and RotationMatrix map to a null
 * JointMetrics, so the two-argument constructor rejects them while the one-argument constructor
 * stores null for them. FromTitle turns a title back into the enum.
 */
using System;
using System.Collections.Generic;

public sealed class BoneMetric
{
    public enum BoneMetricType
    {
        Coordinate   ,
        Velocity     ,
        Acceleration ,
        EulerAngle   ,
        AngularVelocity    ,
        AngularAcceleration,
        Quaternion         ,
        RotationMatrix
    }

    /// <summary>
    /// Titles used by Title, ToString and FromTitle; FromTitle needs these exact strings, spaces
    /// included, e.g. "Euler Angle".
    /// </summary>
    static readonly Dictionary<BoneMetricType, string> SBoneMetricTypeToString = new Dictionary<BoneMetricType, string>
    {
        { BoneMetricType.Coordinate        , "Coordinate"        },
        { BoneMetricType.Velocity          , "Velocity"          },
        { BoneMetricType.Acceleration      , "Acceleration"      },
        { BoneMetricType.EulerAngle        , "Euler Angle"       },
        { BoneMetricType.AngularVelocity   , "Angular Velocity"  },
        { BoneMetricType.AngularAcceleration, "AngularAcceleration"},
        { BoneMetricType.Quaternion        , "Quaternion"        },
        { BoneMetricType.RotationMatrix    , "Rotation Matrix"   }
    };

    /// <summary>
    /// Null for Quaternion and RotationMatrix, so GetValues returns null for objects built from
    /// either of them with the one-argument constructor.
    /// </summary>
    static readonly Dictionary<BoneMetricType, JointMetrics> SBoneMetricTypeToJointMetrics = new Dictionary<BoneMetricType, JointMetrics>
    {
        { BoneMetricType.Coordinate        , JointMetrics.Position            },
        { BoneMetricType.Velocity          , JointMetrics.Velocity            },
        { BoneMetricType.Acceleration      , JointMetrics.Acceleration        },
        { BoneMetricType.EulerAngle        , JointMetrics.Orientation         },
        { BoneMetricType.AngularVelocity   , JointMetrics.AngularVelocity     },
        { BoneMetricType.AngularAcceleration, JointMetrics.AngularAcceleration},
        { BoneMetricType.Quaternion        , null                          },
        { BoneMetricType.RotationMatrix    , null                          }
    };
    /// <summary>
    /// Component counts are 3 for the vector types, 4 for Quaternion and 9 for the 3x3
    /// RotationMatrix. GetComponentName uses this count as its index bound.
    /// </summary>
    static readonly Dictionary<BoneMetricType, int> SBoneMetricTypeToDataDimension = new Dictionary<BoneMetricType, int>
    {
        { BoneMetricType.Coordinate        , 3 },
        { BoneMetricType.Velocity          , 3 },
        { BoneMetricType.Acceleration      , 3 },
        { BoneMetricType.EulerAngle        , 3 },
        { BoneMetricType.AngularVelocity   , 3 },
        { BoneMetricType.AngularAcceleration,3 },
        { BoneMetricType.Quaternion        , 4 },
        { BoneMetricType.RotationMatrix    , 9 }
    };

    /// <summary>
    /// Column names in the order GetComponentName indexes them. Each list's length must equal the
    /// count in the dimension table above, or a valid index can run past the list. Quaternion lists
    /// w first, and RotationMatrix runs through Col1, Col2 and Col3 in turn.
    /// </summary>
    static readonly Dictionary<BoneMetricType, List<string>> metricTypeGeometry = new Dictionary<BoneMetricType, List<string>>
    {
        {BoneMetricType.Coordinate        , new List<string> {"Joint.x","Joint.y","Joint.z"}},
        {BoneMetricType.Velocity          , new List<string> {"Velocity.x", "Velocity.y", "Velocity.z" }},
        {BoneMetricType.Acceleration      , new List<string> {"Acceleration.x","Acceleration.y","Acceleration.z"}},
        {BoneMetricType.EulerAngle        , new List<string> {"Orientation.x", "Orientation.y", "Orientation.z" }},
        {BoneMetricType.AngularVelocity   , new List<string> {"Angular_Velocity.x", "Angular_Velocity.y", "Angular_Velocity.z" }},
        {BoneMetricType.AngularAcceleration,  new List<string>{ "Angular_Acceleration.x", "Angular_Acceleration.y", "Angular_Acceleration.z" } },
        {BoneMetricType.Quaternion        , new List<string> {"Orientation._w","Orientation._x", "Orientation._y", "Orientation._z" } },
        {BoneMetricType.RotationMatrix    , new List<string> {"Orientation.Col1.x", "Orientation.Col1.y","Orientation.Col1.z",
            "Orientation.Col2.x", "Orientation.Col2.y",  "Orientation.Col2.z",
            "Orientation.Col3.x","Orientation.Col3.y","Orientation.Col3.z"   }
        }
    };

    private BoneMetricType _curMetricType;
    private JointMetrics _curJointMetrics;

    /// <summary>
    /// Throws when the type has no JointMetrics mapping or when the metric's own GetMetricType
    /// result differs from type. A throw leaves no object, so storing the type first does no harm.
    /// </summary>
    public BoneMetric(BoneMetricType type, JointMetrics metric)
    {
        StoreBoneMetricType(type);
        if (SBoneMetricTypeToJointMetrics[type] == null)
        {
            throw new ApplicationException("JointMetricsType[" + SBoneMetricTypeToString[type] + "] does not have corresponding JointMetircs, Can not convert it into JointMetrics");
        }
        if (metric.GetMetricType() != type)
        {
            throw new ApplicationException("metric(" + metric.Title + ") is not " + SBoneMetricTypeToString[type]);
        }
        StoreJointMetrics(metric);
    }

    /// <summary>
    /// Takes the static JointMetrics entry for the type from the table instead of a caller's value.
    /// For Quaternion or RotationMatrix that entry is null.
    /// </summary>
    public BoneMetric(BoneMetricType type)
    {
        StoreBoneMetricType(type);
        StoreJointMetrics(SBoneMetricTypeToJointMetrics[type]);
       
    }


    #region -- Properties area

    public BoneMetricType GetMetricType()
    {
        return _curMetricType;
    }

    private void StoreBoneMetricType(BoneMetricType type)
    {
        _curMetricType = type;
    }

    /// <summary>
    /// False only for Quaternion and RotationMatrix, the two types with no JointMetrics mapping;
    /// the six three-component types give true.
    /// </summary>
    public static bool IsVectorMetric(BoneMetricType BoneTypeValue)
    {
        return  BoneTypeValue != BoneMetricType.Quaternion && BoneTypeValue != BoneMetricType.RotationMatrix;
    }

    public bool IsCurrentVector()
    {
        return IsVectorMetric(GetMetricType());
    }

    public JointMetrics GetValues()
    {
        return _curJointMetrics;
    }

    private void StoreJointMetrics(JointMetrics metrics)
    {
        _curJointMetrics = metrics;
    }

    #endregion Properties area



    #region -- BoneMetricsType converter area --
    /// <summary>
    /// ToString returns the same string, so a BoneMetric shows its title when displayed.
    /// </summary>
    public string Title
    {
        get { return SBoneMetricTypeToString[GetMetricType()]; }
    }

    #endregion BoneMetricsType converter area


    public override string ToString()
    {
        return Title;
    }



    public int GetComponentCount()
    {
        return SBoneMetricTypeToDataDimension[GetMetricType()];
    }

    /// <summary>
    /// Valid indexes run from 0 to GetComponentCount() minus 1. For Quaternion that is 0 to 3,
    /// where 0 gives "Orientation._w". Any other index throws ApplicationException.
    /// </summary>
    public string GetComponentName(int index)
    {
        if (index < 0 || index >= GetComponentCount())
        {
            throw new ApplicationException("TMBoneMetricType.GetMetricHeader IndexOutOfRange");
        }
        return metricTypeGeometry[GetMetricType()][index];

    }

    /// <summary>
    /// Scans the title table with an exact string comparison, so "Rotation Matrix" returns
    /// RotationMatrix while "RotationMatrix" or null finds no match and throws.
    /// </summary>
    public static BoneMetricType FromTitle(string value)
    {
        foreach (var valuePair in SBoneMetricTypeToString )
        {
            if(valuePair.Value == value)
            {
                return valuePair.Key;
            }

        }
        throw new ApplicationException( "We do not have corresponding Type to " + value + ".");
    }

}
