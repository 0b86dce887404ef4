// Stand-in for the maker's skeleton-model library (zalleLixSkeletonModels): the binary form of recorded sensor skeleton frames, written from its callers.
using System;
using System.IO;
using zalleLixMath;
using zalleLixSkeletonModels.Kinect2;

namespace zalleLixSkeletonModels
{
    /// <summary>
    /// Layout of one recorded frame: an int body count, then per body slot a presence byte and,
    /// when present, per joint a status byte, the position (3 floats) and the rotation (w, x, y, z
    /// floats).
    /// </summary>
    public static class SkeletonBinaryWriter
    {
        private const int JointSize = 1 + 3 * 4 + 4 * 4;

        public static int GetMaxPossibleActors(SkeletonModel model)
        {
            return 6;
        }

        public static int GetMaxDataSizeInBytes(SkeletonModel model)
        {
            return 4 + GetMaxPossibleActors(model) * (1 + K2SkeletonBody.JointCount * JointSize);
        }
    }

    public sealed class SkeletonBinaryReader
    {
        private readonly SkeletonModel model;

        public SkeletonBinaryReader(SkeletonModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Reads the frame held in count bytes of buffer from offset; no bytes give no frame.
        /// </summary>
        public K2SkeletonFrame ReadK2SkeletonFrame(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return null;
            using (var reader = new BinaryReader(new MemoryStream(buffer, offset, count, false)))
            {
                int bodyCount = reader.ReadInt32();
                if (bodyCount < 0 || bodyCount > SkeletonBinaryWriter.GetMaxPossibleActors(model))
                    throw new InvalidDataException("Invalid skeleton body count: " + bodyCount);
                var bodies = new K2SkeletonBody[bodyCount];
                for (int i = 0; i < bodyCount; i++)
                {
                    if (reader.ReadByte() == 0)
                        continue;
                    var statuses = new TrackingStatus[K2SkeletonBody.JointCount];
                    var positions = new Vector3d[K2SkeletonBody.JointCount];
                    var rotations = new Quaternion[K2SkeletonBody.JointCount];
                    for (int j = 0; j < K2SkeletonBody.JointCount; j++)
                    {
                        statuses[j] = (TrackingStatus)reader.ReadByte();
                        positions[j] = new Vector3d(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        rotations[j] = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    }
                    bodies[i] = new K2SkeletonBody(statuses, positions, rotations);
                }
                return new K2SkeletonFrame(bodies);
            }
        }
    }
}
