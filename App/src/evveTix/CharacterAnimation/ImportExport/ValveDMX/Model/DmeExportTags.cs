/*
 * Export metadata element carrying session, clip, frame and environment details; fields start with
 * fixed defaults and the local date and time at construction, and it reports its DMX class name as
 * DmeModel.
 */
using System;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    internal class DmeExportTags : DmxElement
    {
        public string session;
        public string map;
        public string clip;
        public string mdl;
        public int frameCount;
        public string frameRate;
        public string frameRange;
        public string timeRange;
        public string vproject;
        public string app = "Source 2 Maya DMX Exporter";
        public string appVersion = "22.20.106";
        public string user;
        public string machine;
        public string type = "animSet";
        public string upAxis = "z";
        /// <summary>
        /// Both strings use the current culture's short formats and are taken once, when the object
        /// is created.
        /// </summary>
        public string date = DateTime.Now.ToShortDateString();
        public string time = DateTime.Now.ToShortTimeString();

        public DmeExportTags () : base()
        {
            name = "Save info";
        }

        public override string GetDmxClassName()
        {
            return "DmeModel";
        }
    }
}
