/*
 * Captures a biomechanics editor's export and view settings as plain strings, keeps them as XML
 * between sessions, and applies them back. A static table maps each section and key to a getter
 * and setter on BiomechEditor. FromEditor runs every getter into a string store and also fills a
 * per-bone flag map; ToEditor runs the matching setters. WriteXml and ReadXml move those two
 * stores to and from XML without touching an editor, so a save is FromEditor then WriteXml and a
 * restore is ReadXml then ToEditor. Values travel as invariant-culture text, so each getter's
 * output must be readable by its own setter.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Linq;
using System.Globalization;
using App.Views;


namespace evveTix.Biomech.Editor
{
    /// <summary>
    /// Implements IXmlSerializable, so XmlSerializer gives it a reader and writer at its own
    /// wrapper element. The instance holds state between calls, so FromEditor or ReadXml must fill
    /// it before WriteXml or ToEditor is used.
    /// </summary>
    public class BiomechExportSettings : IXmlSerializable
    {
        /// <summary>
        /// Every conversion uses this, so a double such as 0.5 is written as "0.5" and booleans as
        /// "True" or "False" whatever the user's locale is. Saved files therefore read back the
        /// same on any machine.
        /// </summary>
        private static readonly CultureInfo invCultureInfo = CultureInfo.InvariantCulture;
        /// <summary>
        /// Maps section name to key to accessor. The outer keys become XML element names and the
        /// inner keys become attribute names, so renaming one stops files saved earlier from
        /// loading that value. Enums are written by name and parsed back with ParseEnum. Unit
        /// values are parsed as MeasurementUnit.UnitType names and resolved with FindByKind. The
        /// SttingsTreeViewItem5 entries read and write PlotWinSettings and its per-metric flags.
        /// </summary>
        private static readonly Dictionary<string, IDictionary<string, ValueAccessor>> map = new Dictionary<string, IDictionary<string, ValueAccessor>>
        {
            {
                "SttingsTreeViewItem1",
                new Dictionary<string, ValueAccessor>
                {
                    {
                        "IsExpanded",
                        CreateAccessor(
                            a => Convert.ToString(a.BonesExpanded, invCultureInfo),
                            (a, v) => a.BonesExpanded = Convert.ToBoolean(v, invCultureInfo))
                    }
                }
            },
            {
                "SttingsTreeViewItem2",
                new Dictionary<string, ValueAccessor>
                {
                    {
                        "IsExpanded",
                        CreateAccessor(
                            a => Convert.ToString(a.CoordinatesExpanded, invCultureInfo),
                            (a, v) => a.CoordinatesExpanded = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "LinearCoordinatesType",
                        CreateAccessor(
                            a => a.LinearMotionTypeValue.ToString(),
                            (a, v) => a.LinearMotionTypeValue = ParseEnum<MotionMetricsExtractor.LinearMotionType>(v))
                    },
                    {
                        "Coordinates",
                        CreateAccessor(
                            a => Convert.ToString(a.CoordinatesSelected, invCultureInfo),
                            (a, v) => a.CoordinatesSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "Velocities",
                        CreateAccessor(
                            a => Convert.ToString(a.VelocitiesSelected, invCultureInfo),
                            (a, v) => a.VelocitiesSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "Accelerations",
                        CreateAccessor(
                            a => Convert.ToString(a.AccelerationsSelected, invCultureInfo),
                            (a, v) => a.AccelerationsSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "LinearCoordinatesUnit",
                        CreateAccessor(
                            a => a.LinearCoordinateUnitValue.ToString(),
                            (a, v) => a.LinearCoordinateUnitValue = MeasurementUnit.FindByKind(ParseEnum<MeasurementUnit.UnitType>(v)))
                    },
                    {
                        "VelocityUnits",
                        CreateAccessor(
                            a => a.VelocityUnitValue.ToString(),
                            (a, v) => a.VelocityUnitValue = MeasurementUnit.FindByKind(ParseEnum<MeasurementUnit.UnitType>(v)))
                    },
                    {
                        "AccelerationUnits",
                        CreateAccessor(
                            a => a.AccelerationUnitValue.ToString(),
                            (a, v) => a.AccelerationUnitValue = MeasurementUnit.FindByKind(ParseEnum<MeasurementUnit.UnitType>(v)))
                    }
                }
            },
            {
                "SttingsTreeViewItem3",
                new Dictionary<string, ValueAccessor>
                {
                    {
                        "IsExpanded",
                        CreateAccessor(
                            a => Convert.ToString(a.AnglesExpanded, invCultureInfo),
                            (a, v) => a.AnglesExpanded = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "AnglesType",
                        CreateAccessor(
                            a => a.RotationTypeValue.ToString(),
                            (a, v) => a.RotationTypeValue = ParseEnum<MotionMetricsExtractor.RotationType>(v))
                    },
                    {
                        "EulerAnglesCoordinates",
                        CreateAccessor(
                            a => a.EulerCoordinateSystem.ToIndexString(),
                            (a, v) => a.EulerCoordinateSystem = ParseEulerAnglesSystem(v))
                    },
                    {
                        "EulerAngles",
                        CreateAccessor(
                            a => Convert.ToString(a.EulerAnglesSelected, invCultureInfo),
                            (a, v) => a.EulerAnglesSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "AngularVelocities",
                        CreateAccessor(
                            a => Convert.ToString(a.AngularVelocitiesSelected, invCultureInfo),
                            (a, v) => a.AngularVelocitiesSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "AngularAccelerations",
                        CreateAccessor(
                            a => Convert.ToString(a.AngularAccelerationsSelected, invCultureInfo),
                            (a, v) => a.AngularAccelerationsSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "Quaternions",
                        CreateAccessor(
                            a => Convert.ToString(a.QuaternionsSelected, invCultureInfo),
                            (a, v) => a.QuaternionsSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "RotationMatrices",
                        CreateAccessor(
                            a => Convert.ToString(a.RotationMatricesSelected, invCultureInfo),
                            (a, v) => a.RotationMatricesSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "EulerAngleUnits",
                        CreateAccessor(
                            a => a.EulerAngleUnitValue.ToString(),
                            (a, v) => a.EulerAngleUnitValue = MeasurementUnit.FindByKind(ParseEnum<MeasurementUnit.UnitType>(v)))
                    },
                    {
                        "AngularVelocityUnits",
                        CreateAccessor(
                            a => a.AngularVelocityUnitValue.ToString(),
                            (a, v) => a.AngularVelocityUnitValue = MeasurementUnit.FindByKind(ParseEnum<MeasurementUnit.UnitType>(v)))
                    },
                    {
                        "AngularAccelerationUnits",
                        CreateAccessor(
                            a => a.AngularAccelerationUnitValue.ToString(),
                            (a, v) => a.AngularAccelerationUnitValue = MeasurementUnit.FindByKind(ParseEnum<MeasurementUnit.UnitType>(v)))
                    }
                }
            },
            {
                "SttingsTreeViewItem4",
                new Dictionary<string, ValueAccessor>
                {
                    {
                        "IsExpanded",
                        CreateAccessor(
                            a => Convert.ToString(a.PointCloudExpanded, invCultureInfo),
                            (a, v) => a.PointCloudExpanded = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "PointCloudSubtractBackground",
                        CreateAccessor(
                            a => Convert.ToString(a.PointCloudSubtractBackgroundSelected, invCultureInfo),
                            (a, v) => a.PointCloudSubtractBackgroundSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "PointCloudRGB",
                        CreateAccessor(
                            a => Convert.ToString(a.PointCloudRGBSelected, invCultureInfo),
                            (a, v) => a.PointCloudRGBSelected = Convert.ToBoolean(v, invCultureInfo))
                    },
                    {
                        "PointCloudSubtractBackgroundDistance",
                        CreateAccessor(
                            a => Convert.ToString(a.PointCloudSubtractBackgroundThreshold, invCultureInfo),
                            (a, v) => a.PointCloudSubtractBackgroundThreshold = Convert.ToDouble(v, invCultureInfo))
                    },
                    {
                        "PointCloudExportFormat",
                        CreateAccessor(
                            a => Convert.ToString(a.PointCloudExportFormat, invCultureInfo),
                            (a, v) => a.PointCloudExportFormat = ParseEnum<App.Views.ExportJob.ExportFormat>(v))
                    },
                    {
                        "SelectedCameras",
                        CreateAccessor(
                            a => DepthCamerasToString(a.DepthCamerasExportMap),
                            (a, v) => DepthCamerasFromString(a.DepthCamerasExportMap, v))
                    }
                }
            },
            {
                "SttingsTreeViewItem5",
                new Dictionary<string, ValueAccessor>
                {
                    {
                        "PlotWinTimeInSeconds",
                        CreateAccessor(
                            a => Convert.ToString(a.PlotWinSettings.GetWidth(), invCultureInfo),
                            (a, v) => a.PlotWinSettings.SetWidth(Convert.ToDouble(v, invCultureInfo)))
                    },
                    {
                        "Azimuth",
                        CreateAccessor(
                            a => Convert.ToString(a.PlotWinSettings.GetHeight(), invCultureInfo),
                            (a, v) => a.PlotWinSettings.SetHeight(Convert.ToDouble(v, invCultureInfo)))
                    },
                    {
                        "Elevation",
                        CreateAccessor(
                            a => Convert.ToString(a.PlotWinSettings.GetLeft(), invCultureInfo),
                            (a, v) => a.PlotWinSettings.SetLeft(Convert.ToDouble(v, invCultureInfo)))
                    },
                    {
                        "AutoPosition",
                        CreateAccessor(
                            a => Convert.ToString(a.PlotWinSettings.GetTop(), invCultureInfo),
                            (a, v) => a.PlotWinSettings.SetTop(Convert.ToDouble(v, invCultureInfo)))
                    },
                    {
                        "AutoScale",
                        CreateAccessor(
                            a => Convert.ToString(a.PlotWinSettings.GetIsMaximized(), invCultureInfo),
                            (a, v) => a.PlotWinSettings.SetIsMaximized(Convert.ToBoolean(v, invCultureInfo)))
                    },
                    {
                        "SelectedCoordinate",
                        CreateAccessor(
                            a => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.Coordinate].ToString(),
                            (a, v) => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.Coordinate].ParseFlags(v))
                    },
                    {
                        "SelectedVelocity",
                        CreateAccessor(
                            a => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.Velocity].ToString(),
                            (a, v) => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.Velocity].ParseFlags(v))
                    },
                    {
                        "SelectedAcceleration",
                        CreateAccessor(
                            a => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.Acceleration].ToString(),
                            (a, v) => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.Acceleration].ParseFlags(v))
                    },
                    {
                        "SelectedEulerAngle",
                        CreateAccessor(
                            a => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.EulerAngle].ToString(),
                            (a, v) => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.EulerAngle].ParseFlags(v))
                    },
                    {
                        "SelectedAngularVelocity",
                        CreateAccessor(
                            a => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.AngularVelocity].ToString(),
                            (a, v) => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.AngularVelocity].ParseFlags(v))
                    },
                    {
                        "SelectedAngularAcceleration",
                        CreateAccessor(
                            a => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.AngularAcceleration].ToString(),
                            (a, v) => a.PlotWinSettings.GetMetrics()[BoneMetric.BoneMetricType.AngularAcceleration].ParseFlags(v))
                    }
                }
            }
        };
        /// <summary>
        /// Wraps a getter/setter pair so each table entry is one object; FromEditor calls only the
        /// getter and ToEditor only the setter.
        /// </summary>
        private static ValueAccessor CreateAccessor(Func<BiomechEditor, string> getter, Action<BiomechEditor, string> setter)
        {
            var accessor = new ValueAccessor();
            accessor.SetValueGetter(getter);
            accessor.SetValueSetter(setter);
            return accessor;
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive and also accepts a numeric string such as "1". An
        /// unknown name throws; ToEditor swallows the exception, so that setting keeps the editor's
        /// current value.
        /// </summary>
        private static T ParseEnum<T>(string value) => (T)Enum.Parse(typeof(T), value);

        /// <summary>
        /// Matches on the same index string the getter writes. Single throws when no entry, or more
        /// than one entry, of EulerOrder.All has that string; ToEditor catches the exception.
        /// </summary>
        private static EulerOrder ParseEulerAnglesSystem(string value) =>
            EulerOrder.All.Single(a => a.ToIndexString() == value);

        /// <summary>
        /// Lists the positions of cameras flagged for export, not their names. Example: flags true,
        /// false, true give "0,2", and no flagged camera gives an empty string. The positions only
        /// mean the same cameras if the list keeps its order and length on restore.
        /// </summary>
        private static string DepthCamerasToString(IList<DepthCameraProfileItem> cameraItems) =>
            string.Join(",", cameraItems.Select((a, i) => new { DCPI = a, i })
                                        .Where(a => a.DCPI.IncludeInExport)
                                        .Select(a => Convert.ToString(a.i, invCultureInfo))
                                        .ToArray());

        /// <summary>
        /// Every item in the list is overwritten, not just the listed ones. With four cameras and
        /// "0,2", items 0 and 2 become included and items 1 and 3 excluded. Indexes past the end of
        /// the list are ignored.
        /// </summary>
        private static void DepthCamerasFromString(IList<DepthCameraProfileItem> cameraItems, string value)
        {
            // Null leaves every camera flag as it is, unlike an empty string, which clears them
            // all.
            if (value == null) { return; }
            // Empty pieces such as the one in "0,,2" are dropped. The matching below compares
            // exact text, so a piece with spaces, such as " 2", matches no index.
            var strNums = value.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < cameraItems.Count; i++)
            {
                cameraItems[i].IncludeInExport = strNums.Contains(Convert.ToString(i, invCultureInfo));
            }
        }
        /// <summary>
        /// Maps section name to attribute name to text. ReadXml stores every element it meets here,
        /// including sections the table does not know, and WriteXml writes them all back; unknown
        /// ones are skipped only when ToEditor applies them.
        /// </summary>
        private readonly IDictionary<string, IDictionary<string, string>> data = new Dictionary<string, IDictionary<string, string>>();
        private const string ListSeparator = ",";
        /// <summary>
        /// Maps a bone name, with spaces as in the editor, to its saved flags. It is kept apart
        /// from data because bones form a variable list, not fixed table entries.
        /// </summary>
        private readonly IDictionary<string, BoneExportFlags> boneMap = new Dictionary<string, BoneExportFlags>();
        private const string BonesExportMapTagName = "BonesExportMap";
        private const string IncludeInExportAttrName = "IncludeInExport";
        private const string IsExpandedAttrName = "IsExpanded";
        /// <summary>
        /// Holds the two flags of one bone profile item. Both default to false, which is what
        /// ReadXml relies on when an attribute is absent.
        /// </summary>
        private class BoneExportFlags
        {
            public bool IncludeInExport { get; set; }
            public bool IsExpanded { get; set; }
        }
        /// <summary>
        /// Replaces the whole stored state with the editor's current values, so the result never
        /// mixes with values from an earlier load.
        /// </summary>
        public void FromEditor(BiomechEditor editor)
        {
            if (editor == null) { throw new ArgumentNullException(nameof(editor)); }
            data.Clear();
            foreach (var pair in map)
            {
                var value = new Dictionary<string, string>();
                foreach (var pair2 in pair.Value)
                {
                    value[pair2.Key] = pair2.Value.GetValueGetter()(editor);
                }
                data[pair.Key] = value;
            }
            boneMap.Clear();
            // Keeps only bones that are included or are hand items, so an excluded plain bone
            // leaves no entry. Hand items are kept even when excluded so that their expanded state
            // survives.
            foreach (BonesExportProfileItem b in editor.BonesExportMap)
            {
                if (b.IncludeInExport || b.IsHand)
                {
                    // The key is the first bone's name, the same name ToEditor looks up with
                    // GetBoneProfileByName. A later item with the same first name overwrites the
                    // earlier entry.
                    boneMap[b.Bones[0].Name] = new BoneExportFlags()
                    {
                        IsExpanded = b.IsExpanded,
                        IncludeInExport = b.IncludeInExport
                    };
                }
            }
        }
        /// <summary>
        /// Applies the stored text back to the editor. Sections or keys missing from the table are
        /// skipped, and table keys absent from the store leave their editor values unchanged.
        /// </summary>
        public void ToEditor(BiomechEditor editor)
        {
            if (editor == null) { throw new ArgumentNullException(nameof(editor)); }
            foreach (var pair in data)
            {
                if (!map.TryGetValue(pair.Key, out IDictionary<string, ValueAccessor> dscs)) { continue; }
                foreach (var p in pair.Value)
                {
                    if (dscs.TryGetValue(p.Key, out ValueAccessor dsc))
                    {
                        // A bad value, such as an unknown enum name or a number that cannot be
                        // parsed, skips only that key; the remaining settings still apply.
                        try { dsc.GetValueSetter()(editor, p.Value); } catch (Exception) { } // pass any unexpected errors
                    }
                }
            }
            // Runs before the saved bone flags are written, so bones without a stored entry end in
            // whatever state this call leaves them.
            editor.ResetBonesProfileFlags();
            foreach (var pair in boneMap)
            {
                BonesExportProfileItem b = editor.GetBoneProfileByName(pair.Key);
                if (b == null) { continue; }
                b.IncludeInExport = pair.Value.IncludeInExport;
                // Expanded state is restored only for hand items, matching FromEditor, which keeps
                // other bones only when they are included.
                if (!b.IsHand) { continue; }
                // The editor is notified only when the state actually changes, so restoring a
                // state that already matches triggers no button handling.
                if (b.IsExpanded != pair.Value.IsExpanded)
                {
                    b.IsExpanded = pair.Value.IsExpanded;
                    editor.ExpandBoneButtonStateChanged(b.Bones[0].Name);
                }
            }
        }
        /// <summary>
        /// No schema is supplied; the IXmlSerializable contract allows null here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Clears both stores first, so a read that finds no section leaves an empty object instead
        /// of stale values.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            data.Clear();
            boneMap.Clear();
            // The wrapper element is named after the runtime type, as XmlSerializer names it by
            // default. If the reader is not already on it, the reader skips ahead to the next such
            // element, and the method returns with empty stores when none follows.
            string tag = GetType().Name;
            if (reader.NodeType != XmlNodeType.Element || reader.Name != tag)
            {
                if (!reader.ReadToFollowing(tag)) { return; }
            }
            int sectionDepth = reader.Depth;
            // An empty wrapper has no end tag, so it is consumed here; the reader must be past the
            // wrapper when the method returns.
            if (reader.IsEmptyElement) { reader.Read(); return; }
            while (reader.Read())
            {
                // Only the end tag at the wrapper's own depth ends the section. Reading past it
                // leaves the reader on the following node for the caller.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == sectionDepth)
                {
                    reader.Read();
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string elementName = reader.Name;
                    switch (elementName)
                    {
                        case (BonesExportMapTagName):
                            // In files written by WriteXml, each bone is an attribute-only empty
                            // element, so the first end tag met here is the one closing
                            // BonesExportMap.
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement) { break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    // Reverses the space substitution done in WriteXml, because
                                    // XML element names cannot contain spaces. Example: an element
                                    // named Left_Hand becomes the key "Left Hand".
                                    string boneName = reader.Name.Replace(BoneNameSpaceReplacer, ' ');
                                    var profile = new BoneExportFlags();
                                    // Unknown attributes are ignored. A missing IsExpanded stays
                                    // false, which matches WriteXml writing it only when it is
                                    // true.
                                    while (reader.MoveToNextAttribute())
                                    {
                                        switch (reader.Name)
                                        {
                                            case (IncludeInExportAttrName):
                                                profile.IncludeInExport = Convert.ToBoolean(reader.Value, invCultureInfo);
                                                // This continue resumes the attribute loop and moves
                                                // to the next attribute.
                                                continue;
                                            case (IsExpandedAttrName):
                                                profile.IsExpanded = Convert.ToBoolean(reader.Value, invCultureInfo);
                                                continue;
                                        }
                                    }
                                    boneMap[boneName] = profile;
                                }
                            }
                            // Resumes the outer read loop; the inner loop has already consumed the
                            // closing tag of BonesExportMap.
                            continue;
                        default:
                            // Any other element is a settings section whose attributes become its
                            // key/value pairs. A repeated section name replaces the earlier one.
                            var values = new Dictionary<string, string>();
                            while (reader.MoveToNextAttribute())
                            {
                                values[reader.Name] = reader.Value;
                            }
                            data[elementName] = values;
                            continue;
                    }
                }
            }
        }
        /// <summary>
        /// Writes only the content; XmlSerializer writes the surrounding element named after the
        /// type. Sections with no keys are skipped, and no BonesExportMap element is written when
        /// there are no bones.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in data)
            {
                if (!pair.Value.Any()) { continue; }
                writer.WriteStartElement(pair.Key);
                foreach (var p in pair.Value)
                {
                    WriteAttribute(writer, p.Key, p.Value);
                }
                writer.WriteEndElement();
            }
            if (!boneMap.Any()) { return; }
            writer.WriteStartElement(BonesExportMapTagName);
            foreach (var pair in boneMap)
            {
                // Spaces in bone names are replaced because element names cannot contain them.
                writer.WriteStartElement(pair.Key.Replace(' ', BoneNameSpaceReplacer));
                WriteAttribute(writer, IncludeInExportAttrName, pair.Value.IncludeInExport);
                // IsExpanded is written only when true, which keeps the file short; ReadXml
                // defaults it to false.
                if (pair.Value.IsExpanded)
                {
                    WriteAttribute(writer, IsExpandedAttrName, pair.Value.IsExpanded);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Writes the stored text as it is; the getters have already formatted it with the
        /// invariant culture.
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, string value)
        {
            writer.WriteStartAttribute(name);
            writer.WriteValue(value);
            writer.WriteEndAttribute();
        }
        /// <summary>
        /// Booleans are written as "True" or "False", which Convert.ToBoolean reads back without
        /// regard to case.
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, bool value)
        {
            writer.WriteStartAttribute(name);
            writer.WriteValue(Convert.ToString(value, invCultureInfo));
            writer.WriteEndAttribute();
        }
        /*! \brief Describes setting and getting settings values. */
        private sealed class ValueAccessor
        {
            /// <summary>
            /// Set by CreateAccessor; returns the setting as invariant-culture text.
            /// </summary>
            private Func<BiomechEditor, string> valueGetter;
            /// <summary>
            /// Parses the text and assigns it. It may throw on bad input, and ToEditor catches
            /// that.
            /// </summary>
            private Action<BiomechEditor, string> valueSetter;
            /*! \brief Function to get the setting value. */
            public Func<BiomechEditor, string> GetValueGetter()
            {
                return valueGetter;
            }
            public void SetValueGetter(Func<BiomechEditor, string> getter)
            {
                valueGetter = getter;
            }
            /*! \brief An action to set the setting value. */
            public Action<BiomechEditor, string> GetValueSetter()
            {
                return valueSetter;
            }
            public void SetValueSetter(Action<BiomechEditor, string> setter)
            {
                valueSetter = setter;
            }
        }
        /// <summary>
        /// Replaces a space in bone element names when writing and is turned back into a space when
        /// reading.
        /// </summary>
        private const char BoneNameSpaceReplacer = '_';
    }
}
