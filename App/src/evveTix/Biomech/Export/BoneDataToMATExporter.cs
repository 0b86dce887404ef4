/*
 * Writes bone channel data to a MAT file through AnimationFileWriter. The file holds a header, an
 * export_parameters struct, and then a bone_data_profiles struct with one child struct per
 * non-empty bone list. Each child holds one struct per channel, titled by its metric, whose
 * elements are frames carrying the frame number and one float per track. The parent struct is
 * first written with empty children while its size and position are recorded, then each profile is
 * written, and the recorded block is patched at the end, so these writer calls must stay in this
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using evveTix.Biomech.CSMatIO;
using evveTix.Biomech.CSMatIO.Types;

namespace evveTix.Biomech.Export
{
    public sealed class BoneDataToMATExporter : BoneDataExporter
    {
        /// <summary>
        /// Exists only for the span of Export, which creates it, disposes it and sets it back to
        /// null.
        /// </summary>
        AnimationFileWriter writer;

        public BoneDataToMATExporter(MotionSettings expParams)
            : base(expParams)
        { 
            writer = null;
        }

        public override void Export(BoneChannelList[] exportData, Action<float> UpdateProgressCallback)
        {

            PercentComplete = 0;
            
            // FileMode.Create replaces any existing file of that name.
            writer = new AnimationFileWriter(new BinaryWriter(new FileStream(exporterParams.GetName(), FileMode.Create)));

            /// write header

            writer.WriteHeader(Constants.Profile.Header + Environment.OSVersion.Platform.ToString() +
                                           " synthesized at " + DateTime.Now.ToString(Constants.DataTableFormats.DateTimeWithSeconds));

            // Parameters are written before the profile struct, so they come first in the file.
            writeExportParameters(exportData);

            /// separate structs for each export profile

            KeyedFrameTable parentStruct = new KeyedFrameTable("bone_data_profiles", new int[] { 1, 1 }, 0);

            /// create struct for each profile

            foreach (BoneChannelList bc in exportData)
            {
                if (bc.CountItems() > 0)
                {
                    // Spaces in bone names become underscores because the names serve as struct
                    // field names.
                    KeyedFrameTable childStruct = new KeyedFrameTable(bc.GetBone().Name.Replace(' ', '_'), new int[] { 1, 1 }, 0);

                    parentStruct[childStruct.Name, 0] = childStruct;
                }
            }

            /// Struct stream start & end position tracking

            int numElements = 0;
            long pos = 0;

            /// write empty structs

            writer.WriteEntryRecord(parentStruct, ref numElements, ref pos);
            writer.WriteEntryProperties(parentStruct);

            /// traverse through profiles

            foreach (BoneChannelList bc in exportData)
            {
                if (bc.CountItems() > 0)
                {
                    KeyedFrameTable profileStruct = new KeyedFrameTable(bc.GetBone().Name.Replace(' ', '_'), new int[] { 1, 1 }, 0);

                    // add profile as child
                    parentStruct[profileStruct.Name, 0] = profileStruct;

                    // Each non-empty list adds 100 divided by the full array length; with four
                    // lists, progress moves by 25 per profile.
                    PercentComplete += 100 / (float)exportData.Length;

                    UpdateProgressCallback(PercentComplete);
                    
                    // traverse through segments

                    foreach (BoneChannel bmc in bc)
                    {
                        // add segment as child
                        KeyedFrameTable segmentStruct = new KeyedFrameTable(bmc.GetSource().Title, new int[] { bmc.GetFrameCount(), 1 }, 0);

                        profileStruct[bmc.GetSource().Title, 0] = segmentStruct;

                        // Element i of the segment struct is frame i of the channel, and the
                        // timing column stores the absolute frame, so a channel starting at frame
                        // 120 with three frames stores 120, 121 and 122.
                        for (int i = 0; i < bmc.GetFrameCount(); i++)
                        {
                            ElementGrid<int> timeElemVariable = new ElementGrid<int>(Constants.Segmentation.TimingColumn, new int[] { 1, 1 }, 0);

                            timeElemVariable.SetElement(bmc.GetStartFrame() + i, 0, 0);

                            segmentStruct[Constants.Segmentation.TimingColumn, i] = timeElemVariable;
                            
                            // traverse through segment metrics

                            for (int k = 0; k < bmc.GetTrackCount(); k++)
                            {
                                // Adds one scalar float per track per frame, named by the track,
                                // so a channel with three tracks adds three fields to each frame
                                // element.
                                ElementGrid<float> metricsElemVariable = new ElementGrid<float>(bmc.GetTrackName(k), new int[] { 1, 1 }, 0);

                                metricsElemVariable.SetElement(bmc[k][i], 0, 0);

                                segmentStruct[bmc.GetTrackName(k), i] = metricsElemVariable;
                            }
                        }
                    }

                    // Only this profile's struct goes to the file here; the parent already went
                    // out with placeholder children, and its block is patched below.
                    writer.WriteEntry(profileStruct);
                }
            }
            
            // The header is updated only after every profile is written, so the size stored
            // covers every profile.
            writer.PatchBlockSize(numElements, pos);

            writer.Dispose();

            // Clearing the field lets a later Dispose call skip the writer that was already
            // disposed.
            writer = null;
        }

        void writeExportParameters(BoneChannelList[] exportData)
        {
            /// structure with exporter parameters

            KeyedFrameTable expConfig = new KeyedFrameTable("export_parameters", new int[] { 1, 1 }, 0);

            /// create bone export section

            KeyedFrameTable dataFormats = new KeyedFrameTable("data_formats", new int[] { 1, 1 }, 0);

            // The three format settings are stored as strings taken from their ToString values.
            MLChar lmType = new MLChar("LinearMotionType", exporterParams.GetLinearMotionType().ToString());

            dataFormats["LinearMotionType", 0] = lmType;

            MLChar rotType = new MLChar("RotationType", exporterParams.GetRotationType().ToString());

            dataFormats["RotationType", 0] = rotType;

            MLChar eulerConvention = new MLChar("EulerConvention", exporterParams.EulerCoordinateSystem.ToString());

            dataFormats["EulerConvention", 0] = eulerConvention;

            expConfig["data_formats", 0] = dataFormats;

            /// create segments write columns

            KeyedFrameTable segmentList = new KeyedFrameTable("segment_export_entries", new int[] { 1, 1 }, 0);

            foreach(MotionSettings.BoneSegment entry in exporterParams.GetBoneSegments())
                
                WriteSegmentData(segmentList, entry);
            
            expConfig["segment_export_entries", 0] = segmentList;
            
            // write metrics

            KeyedFrameTable metricsStruct = new KeyedFrameTable("metrics_list", new int[] { 1, 1 }, 0);
            MLChar metricsItem;

            // Export data with no overlapping frame range gives no list, so the metrics list is
            // written empty.
            List<BoneMetric> listOfMetrics = GetMetricsList(exportData);

            foreach (BoneMetric bmp in listOfMetrics ?? new List<BoneMetric>())
            {
                // Only metrics with a record are listed, each as a field named by the metric title
                // that holds the record title.
                if(bmp.GetRecord() != null)
                {
                    metricsItem = new MLChar(bmp.Title, bmp.GetRecord().Title);
                    metricsStruct[bmp.Title, 0] = metricsItem;
                }
            }
            
            expConfig["metrics_list", 0] = metricsStruct;

            writer.WriteEntry(expConfig);
        }
        
        void WriteSegmentData(KeyedFrameTable parent, MotionSettings.BoneSegment data)
        {
            KeyedFrameTable segmentStruct = new KeyedFrameTable(data.Label, new int[] { 1, 1 }, 0);

            // Each of the three segment values is stored only when positive: Length under
            // RotationX, SpanLength under RotationZ and Influence under RotationY. A segment with
            // only Length 0.4 gets a single RotationX field.
            if (data.Length > 0)
            
                AddSegmentValue(segmentStruct, Constants.Segmentation.RotationX, data.Length);
            
            if(data.SpanLength > 0)
            
                AddSegmentValue(segmentStruct, Constants.Segmentation.RotationZ, data.SpanLength);

            if (data.Influence > 0)
            
                AddSegmentValue(segmentStruct, Constants.Segmentation.RotationY, data.Influence);

            parent[data.Label, 0] = segmentStruct;
        }
        
        /// <summary>
        /// Wraps one float in a 1 by 1 grid and adds it to the parent under the given name.
        /// </summary>
        void AddSegmentValue(KeyedFrameTable parent, string valueName, float value)
        {
            ElementGrid<float> rotationValue = new ElementGrid<float>(valueName, new int[] { 1, 1 }, 0);

            rotationValue.SetElement(value, 0, 0);

            parent[valueName, 0] = rotationValue;
        }

        /// <summary>
        /// Closes a writer that is still open when Export did not finish; after a completed Export
        /// the field is null and nothing happens.
        /// </summary>
        public void Dispose()
        {
            if(writer != null)

                writer.Dispose();
        }
    }
}
