/*
 * Writes bone channel data as tab-separated text, either to the file named by the settings or,
 * when no name is set, to a string that is then placed on the clipboard. The text starts with a
 * header holding the export parameters, the included metrics and three column-title lines. It
 * continues with one line per frame across the frame range shared by all channels, each holding
 * the frame number and the values of every matching channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace evveTix.Biomech.Export
{
    public sealed partial class BoneDataToTextExporter : BoneDataExporter
    {
        public BoneDataToTextExporter(MotionSettings expParams)
            : base(expParams)
        {
        }

        public override void Export(BoneChannelList[] exportData, Action<float> UpdateProgressCallback)
        {
            // A null name selects the clipboard path, so the whole output is built in memory
            // before the clipboard is set.
            if (exporterParams.GetName() == null)
            {
                StringWriter sw = new StringWriter();

                Export(sw, exportData, UpdateProgressCallback);

                sw.Flush();

                PutBoneDataToClipboard(sw.ToString());

                sw.Dispose();
            }
            else
            {
                // FileMode.Create replaces any existing file.
                StreamWriter sw = new StreamWriter(new FileStream(exporterParams.GetName(), FileMode.Create));

                Export(sw, exportData, UpdateProgressCallback);

                sw.Flush();

                sw.Dispose();
            }
        }

        void Export(TextWriter writer, BoneChannelList[] exportData, Action<float> UpdateProgressCallback)
        {
            PercentComplete = 0;

            int startTimingSample = 0;
            int endTimingSample = 0;

            List<BoneMetric> metricsList =
                GetMetricsList(exportData, ref startTimingSample, ref endTimingSample);

            // With no channels or no shared frame range, nothing is written, not even the header.
            if (metricsList == null)

                return;

            string line = string.Empty;

            WriteHeader(writer, exportData, metricsList);

            for (int i = startTimingSample; i <= endTimingSample; i++)
            {
                // update progress only every 1 percent

                if (i % (1 + (endTimingSample - startTimingSample) / 100) == 0)
                {
                    // At frame 250 of 0 to 499, this gives 250 times 100 over 500, or 50 percent.
                    PercentComplete = ((float)(i - startTimingSample) * 100 / (endTimingSample - startTimingSample + 1));

                    UpdateProgressCallback(PercentComplete);
                }
                // Each line starts with the frame number and a tab, and each value that follows
                // also ends with a tab.
                line = i.ToString() + "\t";

                foreach (var bc in exportData)
                {
                    if (bc.CountItems() > 0)
                    {
                        // For each metric in the list, every channel of this bone whose range
                        // covers frame i and whose source has that metric type adds all its
                        // tracks, so one bone's values come out grouped in metric-list order.
                        foreach (BoneMetric bmp in metricsList)
                        {
                            foreach (BoneChannel bmc in bc)
                            {
                                // find given profile's metrics collection

                                if (bmc.GetStartFrame() <= i && bmc.EndFrame >= i && bmc.GetSource().GetMetricType() == bmp.GetMetricType())
                                {
                                    // add metrics items here

                                    for (int k = 0; k < bmc.GetTrackCount(); k++)
                                    {
                                        var metrValue = bmc.GetValue(k, i);
                                        {
                                            // Values are written with three decimals, so 1.23456
                                            // becomes 1.235.
                                            line += string.Format("{0:0.000}\t", metrValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                writer.WriteLine(line);
            }
        }

        void WriteHeader(TextWriter writer,
                         BoneChannelList[] exportData, List<BoneMetric> metricsList)
        {
            /// synthesized at date/time

            writer.WriteLine(Constants.Profile.Header + Environment.OSVersion.Platform.ToString() +
                            " synthesized at " + DateTime.Now.ToString(Constants.DataTableFormats.DateTimeWithSeconds));

            writer.WriteLine();

            /// export parameters

            writer.Write("Linear motion type:\t{0}\r\nRotation type:\t{1}\r\nEuler convention:\t{2}\r\nExported segments:\t",
                         exporterParams.GetLinearMotionType(),
                         exporterParams.GetRotationType(),
                         exporterParams.EulerCoordinateSystem.ToString());
          
            // Segments are written one after another on the Exported segments line, with no line
            // breaks between them.
            foreach (MotionSettings.BoneSegment entry in exporterParams.GetBoneSegments())
            {
                WriteSegmentData(writer, entry);
            }

            /// segments data header

            writer.WriteLine();
            writer.WriteLine("Included metrics");
            
            foreach (BoneMetric bmp in metricsList)
            {
                // Only metrics with a record are listed, as title=[record title] pairs on one
                // line.
                if(bmp.GetRecord() != null)
                
                    writer.Write("{0}=[{1}]\t", bmp.Title, bmp.GetRecord().Title);
            }

            writer.WriteLine();

            // The first title line puts each bone's name over its block: a tab, the name, then one
            // tab fewer than the block's total component count, so two metrics of three components
            // each give the name plus five tabs.
            string line = Constants.Segmentation.TimingColumn;

            /// add titles for profile based metrics

            foreach (BoneChannelList bc in exportData)
            {
                line += "\t" + bc.GetBone().Name;

                bool firstFlag = true;
                
                foreach (BoneMetric bmp in metricsList)
                {
                    for (int i = 0; i < bmp.GetComponentCount(); i++)
                    {
                        if (firstFlag)
                        
                            firstFlag = false;
                        else
                            line += "\t";
                    }
                }
            }
            
            writer.WriteLine(line);

            // The second title line puts each metric's title over its components, once per bone,
            // with the title followed by one tab per component.
            line = "____\t";

            /// add titles for metrics based profile columns

            foreach (BoneChannelList bc in exportData)
            {
                foreach (BoneMetric bmp in metricsList)
                {
                    line += bmp.Title;
                    line += "\t";

                    for (int i = 0; i < bmp.GetComponentCount() - 1; i ++)
                    
                        line += "\t";
                }
            }

            writer.WriteLine(line);

            // The third title line names every column as component.bone, with spaces in the bone
            // name turned into underscores.
            line = "____";

            /// add titles for profile columns

            foreach (BoneChannelList bc in exportData)
            {
                foreach (BoneMetric bmp in metricsList)
                {
                    for (int i = 0; i < bmp.GetComponentCount(); i++)
                    {
                        line += "\t";

                        line += bmp.GetComponentName(i);

                        line += ".";

                        line += bc.GetBone().Name.Replace(' ', '_');
                    }
                }
            }

            writer.WriteLine(line);
        }

        void WriteSegmentData(TextWriter writer, MotionSettings.BoneSegment data)
        {
            // Writes the label, then for each positive value among Length, SpanLength and
            // Influence a tab and that value followed by =1, with no line break at the end.
            writer.Write("{0}", data.Label);
            
            if(data.Length > 0)            
                writer.Write("\t{0}=1", data.Length);
            
            if(data.SpanLength > 0)
                writer.Write("\t{0}=1", data.SpanLength);
            
            if(data.Influence > 0)
                writer.Write("\t{0}=1", data.Influence);
        }

        void PutBoneDataToClipboard(string contentString)
        {
            // Places the text on the WPF clipboard as plain text.
            Clipboard.SetText(contentString, TextDataFormat.Text);
        }
    }
}
