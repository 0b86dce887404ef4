/*
 * Base class for bone data exporters. Create picks a concrete subclass from the settings' source
 * kind, and each subclass's Export writes the channel lists and reports progress through both
 * PercentComplete notifications and a callback. GetMetricsList gives subclasses the distinct
 * metrics present in the data and the frame range that every channel covers, or null when no such
 * range exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace evveTix.Biomech.Export
{
    public abstract class BoneDataExporter : INotifyPropertyChanged
    {
        protected MotionSettings exporterParams;

        float percentComplete;
        
        protected const string PercentCompletePropName = "PercentComplete";

        public BoneDataExporter(MotionSettings expParams)
        {
            percentComplete = 0;

            exporterParams = expParams;
        }

        /// <summary>
        /// Mat goes to the MAT writer, Tsv and Clipboard both go to the text writer, and any other
        /// kind yields null, which callers must check.
        /// </summary>
        public static BoneDataExporter Create(MotionSettings expParams)
        {
            switch (expParams.GetSourceKind())
            {
                case MotionSettings.SourceKind.Mat:

                    return new BoneDataToMATExporter(expParams);

                case MotionSettings.SourceKind.Tsv:
                case MotionSettings.SourceKind.Clipboard:

                    return new BoneDataToTextExporter(expParams);

                default:

                    return null;
            }
        }

        public abstract void Export(BoneChannelList[] exportData, Action<float> UpdateProgressCallback);

        /// <summary>
        /// Walks every channel of every non-empty list, keeping the largest start frame and the
        /// smallest end frame, so the result is the range shared by all channels: channels spanning
        /// 10–50 and 20–80 give 20–50. Metrics are kept once per metric type, and the first channel
        /// of a type supplies the entry. The result is null when no channel exists or the ranges
        /// don't overlap; for example, 10–15 and 20–30 leave start 20 above end 15.
        /// </summary>
        protected virtual List<BoneMetric> GetMetricsList(BoneChannelList[] exportData,
                                                          ref int startFrame, ref int endFrame)
        {
            List<BoneMetric> result = new List<BoneMetric>();

            int lastFrameIndex = -1;

            startFrame = lastFrameIndex;
            endFrame = lastFrameIndex;

            foreach (var bc in exportData)
            {
                if (bc.CountItems() > 0)
                {
                    foreach (BoneChannel bmc in bc)
                    {
                        if (startFrame == -1 || startFrame < bmc.GetStartFrame())

                            startFrame = bmc.GetStartFrame();

                        if (endFrame == -1 || endFrame > bmc.EndFrame)

                            endFrame = bmc.EndFrame;

                        BoneMetric bmp = bmc.GetSource();

                        // search in existing
                        bool found = false;

                        foreach (BoneMetric bmp1 in result)
                        {
                            if (bmp.GetMetricType() == bmp1.GetMetricType())
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)

                            result.Add(bmp);
                    }
                }
            }

            if (startFrame < 0 || endFrame < startFrame)

                return null;

            return result;
        }

        /// <summary>
        /// For callers that need only the metrics; the frame range is computed and then discarded.
        /// </summary>
        protected virtual List<BoneMetric> GetMetricsList(BoneChannelList[] exportData)
        {
            int startFrame = -1;
            int endFrame = -1;

            return GetMetricsList(exportData, ref startFrame, ref endFrame);
        }
        #region INotifyPropertyChanged
        
        public float PercentComplete
        {
            get { return percentComplete; }
            protected set
            {
                percentComplete = value;
                NotifyPropertyChanged("PercentComplete");
            }
        }

        // Inherited from INotifyPropertyChanged interface.
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propName)
        {
            // A null or empty name throws ArgumentNullException before any handler runs.
            if (String.IsNullOrEmpty(propName))
                throw new ArgumentNullException("propName");

            var propChanged = PropertyChanged;
            if (propChanged != null)
            {
                propChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
