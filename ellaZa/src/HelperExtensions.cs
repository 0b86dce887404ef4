/*
 * Binary read and write helpers for the file format, plus equality and hashing helpers that agree
 * with them. Nullable values use in-band sentinels: null byte arrays as zero length, null strings
 * as empty, null doubles as NaN and null time spans as long.MinValue ticks. The DeepEquals
 * overloads treat a null collection as equal to an empty one, and the matching GetDeepHashCode
 * overloads return the same value for both, so values that compare equal also hash equal.
 */
using System;
using System.IO;
using System.Collections.Generic;
using cytaRia;
using ellaZa.Codecs.ImageLike;

namespace ellaZa
{

    static class HelperExtensions
    {
        #region Consts
        /// <summary>
        /// Each TimeSpan? is written as one Int64 tick count, and FrameTiming multiplies this size
        /// by its item count.
        /// </summary>
        public const int TIMESPAN_SIZE_IN_BYTES = sizeof(long);

        /// <summary>
        /// That is 268,435,456 bytes, enforced both on write and on read, so a corrupt length
        /// cannot request a huge array.
        /// </summary>
        private const int MAX_DATA_SIZE = 256 * 1024 * 1024; // 256MB
        private const long NULL_TIMESPAN_TICKS = long.MinValue;
        #endregion

        #region Assistance for writing and reading various structures
        public static void WriteData(this BinaryWriter writer, byte[] data)
        {
            // A null array is written as length 0 with no bytes, so ReadData returns an empty
            // array for it, never null.
            var size = data == null ? 0 : data.Length;
            if (size > MAX_DATA_SIZE)
                throw new ArgumentException("data too long");

            writer.Write(size);
            if (size > 0)
                writer.Write(data);
        }

        public static byte[] ReadData(this BinaryReader reader)
        {
            var size = reader.ReadInt32();
            // A negative or oversized length means the stream is not in this format.
            if (size < 0 || size > MAX_DATA_SIZE)
                throw new FileFormatException();

            return reader.ReadBytes(size);
        }

        public static void Write(this IList<KeyValuePair<string, string>> list, BinaryWriter writer)
        {
            writer.Write(list.Count);
            foreach (var nameAndValue in list) {
                // Null keys and values are written as empty strings, matching DeepEquals, which
                // treats null and empty alike.
                writer.Write(nameAndValue.Key ?? string.Empty);
                writer.Write(nameAndValue.Value ?? string.Empty);
            }
        }

        public static void Read(this IList<KeyValuePair<string, string>> list, BinaryReader reader)
        {
            list.Clear();
            var count = reader.ReadInt32();
            // Each string is read with the length-prefixed encoding that
            // BinaryWriter.Write(string) produced, key first, then value.
            for (int i = 0; i < count; ++i)
                list.Add(new KeyValuePair<string, string>(reader.ReadString(), reader.ReadString()));
        }

        public static void Write(this IList<double?> list, BinaryWriter writer)
        {
            writer.Write(list.Count);
            foreach (var item in list)
                writer.Write(item ?? Double.NaN);
        }

        public static void Read(this IList<double?> list, BinaryReader reader)
        {
            list.Clear();
            var count = reader.ReadInt32();
            for (int i = 0; i < count; ++i) {
                var v = reader.ReadDouble();
                list.Add(Double.IsNaN(v) ? null : new double?(v));
            }
        }

        public static void Write(this BinaryWriter writer, StatisticalValue sv)
        {
            // The order is average, deviation, max, min, and ReadStatisticalValue reads in this
            // same order.
            writer.Write(sv.Average);
            writer.Write(sv.Deviation);
            writer.Write(sv.Max);
            writer.Write(sv.Min);
        }

        public static StatisticalValue ReadStatisticalValue(this BinaryReader reader)
        {
            var average = reader.ReadDouble();
            var deviation = reader.ReadDouble();
            var max = reader.ReadDouble();
            var min = reader.ReadDouble();
            return new StatisticalValue(average, deviation, min, max);
        }

        public static void Write(this BinaryWriter writer, TimeSpan? timeSpan)
        {
            // Example: null is stored as long.MinValue, and one second is stored as 10,000,000
            // ticks.
            var ticks = timeSpan == null ? NULL_TIMESPAN_TICKS : timeSpan.Value.Ticks;
            writer.Write(ticks);
        }

        public static TimeSpan? ReadTimeSpan(this BinaryReader reader)
        {
            var ticks = reader.ReadInt64();
            // Only non-negative ticks or the null sentinel are accepted; any other negative value
            // throws FileFormatException.
            if (ticks >= 0)
                return new TimeSpan(ticks);
            if (ticks == NULL_TIMESPAN_TICKS)
                return null;

            throw new FileFormatException();
        }

        public static void Write(this BinaryWriter writer, BackgroundData background)
        {
            // Mean is written before max, each as a length-prefixed blob, so a null part reads
            // back as an empty array.
            writer.WriteData(background.Mean);
            writer.WriteData(background.Max);
        }

        public static BackgroundData ReadBackgroundData(this BinaryReader reader)
        {
            var mean = reader.ReadData();
            var max = reader.ReadData();
            return new BackgroundData(mean, max);
        }
        #endregion

        #region Assistance for equality and hashing
        public static bool DeepEquals(this byte[] left, byte[] right)
        {
            // Null and empty arrays are equal, but a null array and a non-empty one are not.
            if (left == null || right == null)
                return (left == null || left.Length==0) && (right == null || right.Length==0);
            if (left.Length != right.Length)
                return false;
            for (int i = 0; i < left.Length; i++) {
                if (left[i] != right[i])
                    return false;
            }

            return true;
        }

        public static bool DeepEquals(this IList<KeyValuePair<string, string>> left, IList<KeyValuePair<string, string>> right)
        {
            if (left == null || right == null)
                return (left == null || left.Count == 0) && (right == null || right.Count == 0);
            if (left.Count != right.Count)
                return false;
            for (int i = 0; i < left.Count; i++) {
                if ((left[i].Key??string.Empty) != (right[i].Key??string.Empty) || (left[i].Value??string.Empty) != (right[i].Value ?? string.Empty))
                    return false;
            }

            return true;
        }

        public static bool DeepEquals(this IList<double?> left, IList<double?> right)
        {
            if (left == null || right == null)
                return (left == null || left.Count == 0) && (right == null || right.Count == 0);
            if (left.Count != right.Count)
                return false;
            for (int i = 0; i < left.Count; i++) {
                var l = left[i];
                var r = right[i];
                // After the null check, nulls on both sides compare equal through the shared
                // double.MinValue substitute.
                if (((l == null) != (r == null)) || ((l ?? double.MinValue) != (r ?? double.MinValue)))
                    return false;
            }

            return true;
        }

        public static int GetDeepHashCode(this byte[] left)
        {
            if (left == null)
                return 0;
            int res = 0;
            for (int i = 0; i < left.Length; i++)
                res ^= left[i] << ((i % sizeof(int)) * 8);
            return res;
        }

        public static int GetDeepHashCode(this IList<KeyValuePair<string, string>> left)
        {
            if (left == null)
                return 0;
            int res = 0;
            foreach (var nameAndValue in left) {
                res ^= (nameAndValue.Key ?? string.Empty).GetHashCode();
                res ^= (nameAndValue.Value??string.Empty).GetHashCode();
            }
            return res;
        }

        public static int GetDeepHashCode(this IList<double?> left)
        {
            if (left == null)
                return 0;
            int res = 0;
            foreach (var item in left)
                res ^= (item ?? double.MinValue).GetHashCode();
            return res;
        }
        #endregion

        #region Miscellaneous
        public static void CheckMarker(this BinaryReader reader, uint expectedMarker)
        {
            var actualMarker = reader.ReadUInt32();
            // Reads four bytes, while the ushort overload below reads two; any mismatch throws
            // FileFormatException.
            if (actualMarker != expectedMarker)
                throw new FileFormatException();
        }

        public static void CheckMarker(this BinaryReader reader, ushort expectedMarker)
        {
            var actualMarker = reader.ReadUInt16();
            if (actualMarker != expectedMarker)
                throw new FileFormatException();
        }
        #endregion
    }
}
