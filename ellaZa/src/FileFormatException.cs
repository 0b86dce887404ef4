/*
 * IOException subclass for malformed files, thrown by TrackHeader when read items fail validation;
 * the parameterless form uses the InvalidVideoFileFormat resource message.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace ellaZa
{
    [Serializable]
    public class FileFormatException : IOException
    {
        public FileFormatException()
            : base(Properties.Resources.InvalidVideoFileFormat)
        {
        }

        public FileFormatException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Serialization constructor that pairs with the Serializable attribute to rebuild the
        /// exception from SerializationInfo.
        /// </summary>
        public FileFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public FileFormatException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
