/*
 * Manages a per-type list of optional binary fields that are written after a header's fixed
 * fields. Each record is an id, a length and a blob, and a zero id ends the list. Reading
 * tolerates data that ends before the terminator and skips blobs whose id is not registered. The
 * same serialiser functions also drive equality and hashing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ellaZa;

namespace ellaZa.Codecs
{
    class OptionalFieldsDescriptor<T> where T : class
    {
        readonly List<Descriptor> list = new List<Descriptor>();

        /// <summary>
        /// Ids must be unique within one descriptor; a duplicate throws. Write order follows
        /// registration order.
        /// </summary>
        public void RegisterField(int uniqueSaveId,
            Func<T, byte[]> toBinaryFunc, Action<T, byte[]> fromBinaryAction)
        {
            var descriptor = GetDescriptorById(uniqueSaveId);
            if (descriptor != null)
            {
                throw new ArgumentException("saveId is not unique for " + uniqueSaveId, "uniqueSaveId");
            }
            var result = new Descriptor
            {
                SaveId = uniqueSaveId,
                ToBinaryFunc = toBinaryFunc,
                FromBinaryAction = fromBinaryAction
            };
            list.Add(result);
        }

        /// <summary>
        /// Each record is written as the id (int32), then the blob length (int32), then the blob
        /// bytes.
        /// </summary>
        public void WriteFieldsOf(T obj, BinaryWriter toWriter)
        {
            foreach (var descr in list)
            {
                var blob = descr.ToBinaryFunc(obj);
                toWriter.Write(descr.SaveId);
                toWriter.Write(blob.Length);
                toWriter.Write(blob);
            }
            toWriter.Write(0);  // no next optional field
        }

        /// <summary>
        /// Reading stops on clean end of data or on an id of zero or below. A negative size, or a
        /// size larger than the remaining seekable stream, is rejected before allocating. For
        /// example, with 10 bytes left, a declared size of 1000 throws instead of allocating 1000
        /// bytes.
        /// </summary>
        public void ReadFieldsOf(T obj, BinaryReader fromReader)
        {
            while (true)
            {
                var saveId = ReadInt32OrNullIfEof(fromReader);
                if (saveId == null)
                {
                    return;  // eof
                }
                if (saveId.Value <= 0)
                {
                    return;
                }
                var size = fromReader.ReadInt32();
                if (size < 0)
                {
                    throw new FileFormatException();
                }
                var stream = fromReader.BaseStream;
                if (stream.CanSeek && size > stream.Length - stream.Position)
                {
                    throw new FileFormatException();
                }
                var blob = new byte[size];
                // A short read, possible on non-seekable streams, is treated as a corrupt file.
                var readed = fromReader.Read(blob, 0, size);
                if (readed != size)
                {
                    throw new FileFormatException();
                }
                var descriptor = GetDescriptorById(saveId.Value);
                if (descriptor != null)
                {
                    descriptor.Value.FromBinaryAction(obj, blob);
                }
                // else just ignore this blob
            }
        }

        /// <summary>
        /// Fields count as equal when their serialised blobs are equal byte for byte. Two nulls are
        /// equal; one null is not.
        /// </summary>
        public bool FieldsValuesAreEqual(T left, T right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            if (ReferenceEquals(right, null))
            {
                return false;
            }
            foreach (var descriptor in list)
            {
                var blob1 = descriptor.ToBinaryFunc(left);
                var blob2 = descriptor.ToBinaryFunc(right);
                if (!blob1.DeepEquals(blob2))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A null object hashes to 0. Otherwise the blob hashes are combined with XOR, matching the
        /// byte-for-byte equality in `FieldsValuesAreEqual`.
        /// </summary>
        public int GetHashCodeOfFieldsValues(T obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return 0;
            }
            int result = 0;
            foreach (var descriptor in list)
            {
                var blob = descriptor.ToBinaryFunc(obj);
                result ^= blob.GetDeepHashCode();
            }
            return result;
        }

        /// <summary>
        /// Returns a nullable struct so that "not found" can be told apart from a default
        /// descriptor. The search is linear.
        /// </summary>
        Descriptor? GetDescriptorById(int saveId)
        {
            return list.Where(item => item.SaveId == saveId)
                .Select(item => (Descriptor?)item)
                .FirstOrDefault();
        }

        /// <summary>
        /// Zero bytes read means end of data and gives null. One to three bytes means a truncated
        /// id and throws. The bytes are converted with `BitConverter`.
        /// </summary>
        int? ReadInt32OrNullIfEof(BinaryReader reader)
        {
            var bytes = new byte[4];
            var readed = reader.Read(bytes, 0, bytes.Length);
            if (readed == 0)
            {
                return null;
            }
            if (readed != bytes.Length)
            {
                throw new FileFormatException();
            }
            return BitConverter.ToInt32(bytes, 0);
        }

        struct Descriptor
        {
            public int SaveId;
            public Func<T, byte[]> ToBinaryFunc;
            public Action<T, byte[]> FromBinaryAction;
        }
    }
}
