using System;
using System.Collections.Generic;

/// <summary>
/// Provides the value bands of the layers.
/// </summary>
internal static class BandLookup
{
    /// <summary>
    /// The bands are inclusive, and the values 200, 300, 400 and 500 lie between bands and belong
    /// to no layer, as do zero and negatives.
    /// </summary>
    public static readonly short Band0Start = 1;
    public static readonly short Band0End = 199;
    public static readonly short Band1Start = 201;
    public static readonly short Band1End = 299;
    public static readonly short Band2Start = 301;
    public static readonly short Band2End = 399;
    public static readonly short Band3Start = 401;
    public static readonly short Band3End = 499;
    public static readonly short Band4Start = 501;
    public static readonly short Band4End = 599;

    /// <summary>
    /// The order in the map does not match band order; lookups do not depend on it, since the bands
    /// never overlap.
    /// </summary>
    private static readonly IDictionary<ellaZa.Format.TrackKind, BandRange> BandMap =
        new Dictionary<ellaZa.Format.TrackKind, BandRange>
        {
            { ellaZa.Format.TrackKind.Color, new BandRange(Band0Start, Band0End) },
            { ellaZa.Format.TrackKind.Depth, new BandRange(Band1Start, Band1End) },
            { ellaZa.Format.TrackKind.Gyro, new BandRange(Band4Start, Band4End) },
            { ellaZa.Format.TrackKind.Skeleton, new BandRange(Band3Start, Band3End) },
            { ellaZa.Format.TrackKind.Sound, new BandRange(Band2Start, Band2End) }
        };

    /// <summary>
    /// Finds the layer whose band contains the provided value.
    /// </summary>
    /// <param name="value">The value to look up.</param>
    /// <returns>The corresponding <see cref="ellaZa.Format.TrackKind"/>.</returns>
    public static ellaZa.Format.TrackKind FindBandKey(short value)
    {
        // The first band containing the value wins; with disjoint bands at most one can match.
        foreach (var pair in BandMap)
        {
            if (pair.Value.Contains(value))
                return pair.Key;
        }

        // Values outside every band, such as 0 or 250, throw instead of returning a default layer.
        throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194704121));
    }

    /// <summary>
    /// Tests whether the provided value falls into the band of the provided layer.
    /// </summary>
    /// <param name="value">The value to test.</param>
    /// <param name="condition">The layer whose band is used.</param>
    /// <returns><c>true</c> if the value is inside the band.</returns>
    public static bool IsInBand(short value, ellaZa.Format.TrackKind condition)
    {
        BandRange range;
        // A layer without a band throws rather than answering false.
        if (!BandMap.TryGetValue(condition, out range))
            throw new ArgumentOutOfRangeException(nameof(condition));

        return range.Contains(value);
    }

    /// <summary>
    /// Provides an inclusive range of values.
    /// </summary>
    private struct BandRange
    {
        /// <summary>
        /// The first value of the range.
        /// </summary>
        public readonly short Start;

        /// <summary>
        /// The last value of the range.
        /// </summary>
        public readonly short End;

        /// <summary>
        /// Instantiates a new instance of the <see cref="BandRange"/> struct.
        /// </summary>
        /// <param name="start">The first value.</param>
        /// <param name="end">The last value.</param>
        public BandRange(short start, short end)
        {
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Tests whether the value lies in the range.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns><c>true</c> if the value is inside the range.</returns>
        public bool Contains(short value)
        {
            // Both ends count: Contains(1) and Contains(199) are true for band 0.
            if (Start > value)
                return false;

            return value <= End;
        }
    }
}
