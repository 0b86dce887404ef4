/*
 * Holds an element reference as a GUID plus its resolved value in Object; DmeTransform.Create
 * follows Object and returns null when it is null.
 */
using System;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX
{
    public class DmxElementRef
    {
        public Guid GUID;
        public DmxValue Object;

        public DmxElementRef(string guid)
        {
            // In the empty GUID, probably means NULL
            if (guid == null || guid.Length == 0)
            {
                GUID = Guid.Empty;
                return;
            }

            // Non-empty text that is not a GUID makes this throw FormatException.
            GUID = new Guid(guid);
        }
        public DmxElementRef(Guid guid)
        {
            GUID = guid;
        }
    }
}
