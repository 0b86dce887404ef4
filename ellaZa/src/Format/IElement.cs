/*
 * Internal contract for format elements that read and write themselves in binary.
 */
using System.IO;

namespace ellaZa.Format
{
    interface IElement
    {
        void Read(BinaryReader reader);

        void Write(BinaryWriter writer);
    }
}
