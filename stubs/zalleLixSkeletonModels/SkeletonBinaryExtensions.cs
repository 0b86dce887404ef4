// Stand-in for the maker's skeleton-model library (zalleLixSkeletonModels): binary form of actor heights and takes, written from their callers.
using System.IO;

namespace zalleLixSkeletonModels
{
    public static class SkeletonBinaryExtensions
    {
        public static void Write(this BinaryWriter writer, ActorHeightData value)
        {
            writer.Write(value.ActorHeight);
            writer.Write(value.FramesUsedForCalculation);
        }

        public static ActorHeightData ReadActorHeightData(this BinaryReader reader)
        {
            double height = reader.ReadDouble();
            return new ActorHeightData(height, reader.ReadInt32());
        }

        public static void Write(this BinaryWriter writer, TakeData value)
        {
            writer.Write(value.BeginFrameIndex);
            writer.Write(value.EndFrameIndex);
        }

        public static TakeData ReadTakeData(this BinaryReader reader)
        {
            int begin = reader.ReadInt32();
            return new TakeData(begin, reader.ReadInt32());
        }
    }
}
