/*
 * Scene-graph node read from a parsed DMX value: the DmxValue constructor fills transform,
 * visibility and name, and recursively builds a DmeDag for every entry of the children array.
 */
using evveTix.CharacterAnimation.ImportExport.ValveDMX;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    /// <summary>
    /// Parent of DmeModel and a bone in a model (sub items are joints, not bones)
    /// </summary>
    class DmeDag : DmxElement
    {
        public DmeTransform transform;
        public DmeDag[] children;
        public bool visible = true;

        public DmeDag()
        {
        }

        public DmeDag(DmxValue kv) : this()
        {
            // A missing transform, visible, name or children key throws KeyNotFoundException;
            // transform itself may come back null from Create.
            transform = DmeTransform.Create(kv.SubKeys["transform"]);
            visible = (bool)(kv.SubKeys["visible"].Value);
            name = (string)kv.SubKeys["name"].Value;

            var children_ = (DmxValue[])kv.SubKeys["children"].Value;
            children = new DmeDag[children_.Length];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = new DmeDag(children_[i]);
            }
        }
    }
}
