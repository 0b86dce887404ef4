/*
 * Base for DMX model elements: each instance gets a fresh random id, and GetDmxClassName reports
 * the runtime type name unless a subclass overrides it.
 */
using System;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX
{
    public class DmxElement
    {
        public const string ID_TAG = "id";
        public const string ELEMENTID_TAG = "elementid";
        public const string NAME_TAG = "name";

        public Guid id = Guid.NewGuid();
        public string name;

        public DmxElement()
        {

        }

        public virtual string GetDmxClassName()
        {
            return GetType().Name;
        }
    }
}
