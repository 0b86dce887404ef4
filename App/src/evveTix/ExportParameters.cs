/*
 * Holds two groups of read-only settings, one for exporting a frame range from cameras and one for
 * opening or saving a file; in the export group only the length can be changed.
 */
using System;

using WinForms = System.Windows.Forms;
using WPFRect = System.Windows.Rect;
using DrawRect = System.Drawing.Rectangle;


namespace evveTix
{
    public class ExportParameters
    {
        public int CamerasCount { get; private set; }

        public bool IsTrialFormat { get; private set; }
        public bool IsDepth { get; private set; }

        public TimeSpan TimePerFrame { get; private set; }

        public int BeginFrame { get; private set; }
        public int LengthInFrames { get; set; }
        /// <summary>
        /// Converts through ticks: 25 frames at 40 ms each reads as 1 s, and setting 1.03 s stores
        /// 25 frames because the division truncates.
        /// </summary>
        public TimeSpan Length { get { return new TimeSpan(TimePerFrame.Ticks * LengthInFrames); } set { LengthInFrames = (int)(value.Ticks / TimePerFrame.Ticks); } }
    }

    public class OpenSaveParameters
    {
        public int CamerasCount { get; private set; }

        public bool IsTrialFormat { get; private set; }
        public bool IsDepth { get; private set; }

        public string FileName { get; private set; }
    }
}
