/*
 * Maps item type ids to track kinds by fixed inclusive ranges: color covers 1–199, and depth,
 * sound, skeleton and gyro each cover x01–x99 of their hundred. Ids such as 0, 200, 300 or 600
 * fall in no range.
 */
using System;
using System.Collections.Generic;

namespace ellaZa.Format
{
    public static class ItemTypeIdRanges
    {
        public static readonly short ColorMin = 1;
        public static readonly short ColorMax = 199;
        public static readonly short DepthMin = 201;
        public static readonly short DepthMax = 299;
        public static readonly short SoundMin = 301;
        public static readonly short SoundMax = 399;
        public static readonly short SkeletonMin = 401;
        public static readonly short SkeletonMax = 499;
        public static readonly short GyroMin = 501;
        public static readonly short GyroMax = 599;

        private struct Range
        {
            public readonly short Min;
            public readonly short Max;

            public Range(short min, short max)
            {
                Min = min;
                Max = max;
            }

            /// <summary>
            /// Both bounds are inclusive: for Depth, 201 and 299 match, while 200 and 300 do not.
            /// </summary>
            public bool IsIn(short value)
            {
                return (Min <= value && value <= Max);
            }
        }

        /// <summary>
        /// The ranges do not overlap, so dictionary order cannot change which kind a lookup finds.
        /// </summary>
        private static readonly IDictionary<TrackKind, Range> trackKindToRangeDict = new Dictionary<TrackKind, Range>()
        {
            {TrackKind.Color, new Range(ColorMin, ColorMax)},
            {TrackKind.Depth, new Range(DepthMin, DepthMax)},
            {TrackKind.Gyro, new Range(GyroMin, GyroMax)},
            {TrackKind.Skeleton, new Range(SkeletonMin, SkeletonMax)},
            {TrackKind.Sound, new Range(SoundMin, SoundMax)}
        };

        /// <summary>
        /// Example: 250 lies inside 201–299 and yields Depth, while 500 lies outside every range
        /// and throws ArgumentOutOfRangeException.
        /// </summary>
        public static TrackKind GetTrackKindByItemTypeId(short itemTypeId)
        {
            foreach (var kvp in trackKindToRangeDict) {
                if (kvp.Value.IsIn(itemTypeId))
                    return kvp.Key;
            }

            throw new ArgumentOutOfRangeException("itemTypeId");
        }

        public static bool DoesItemTypeIdCorrespondToTrackKind(short itemTypeId, TrackKind trackKind)
        {
            Range range;
            // A TrackKind with no entry in the dictionary throws instead of returning false.
            if (!trackKindToRangeDict.TryGetValue(trackKind, out range))
                throw new ArgumentOutOfRangeException("trackKind");

            return range.IsIn(itemTypeId);
        }
    }
}
