using System;
using System.ComponentModel;
using System.Drawing.Design;
using quasaNia.Codecs;

namespace Modes
{
    /// <summary>
    /// Type of a marker set
    /// </summary>
    public enum ReconstructionMethod
    {
        /// <summary>
        /// Marker set with a small amount of markers describing the shape of the model
        /// </summary>
        [Description("Manual with less details")]
        ManualRough,
        /// <summary>
        /// Marker set manually distributed over the surface of a model
        /// </summary>
        [Description("Manual with more details")]
        ManualDetailed,
        /// <summary>
        /// Marker set with an arbitrary amount of markers inside of and on the surface of a model generated to satisfy the requested properties
        /// of the marker set (e.g. minimum distance between markers)
        /// </summary>
        [Description("Generated surface")]
        GeneratedSurface,
        /// <summary>
        /// Marker set with an arbitrary amount of markers inside a model bounding box generated to satisfy the requested properties
        /// of the marker set (e.g. minimum distance between markers) - some markers will be outside of the surface of a model
        /// </summary>
        [Description("Generated volume")]
        GeneratedVolume
    }
}
