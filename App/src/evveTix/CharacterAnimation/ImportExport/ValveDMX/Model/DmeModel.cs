/*
 * Skeleton model element: the parameterless constructor keeps the defaults, while the DmxValue
 * constructor reads name, transform, visibility, up axis and children from a parsed value,
 * building every child as a DmeDag tree.
 */
using evveTix.CharacterAnimation.ImportExport.ValveDMX;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    class DmeModel : DmxElement
    {
        public DmeTransform transform;
        public DmxElement shape;
        public DmeDag[] children;
        public DmxElement[] jointList;
        public bool visible = true;
        public string upAxis = "z";
        public DmxElement[] baseStates;

        public DmeModel() : base()
        {
        }

        /// <summary>
        /// shape, jointList and baseStates stay null here, and any absent key read below throws
        /// KeyNotFoundException.
        /// </summary>
        public DmeModel(DmxValue kv) : base()
        {
            name = (string)kv.SubKeys["name"].Value;
            transform = DmeTransform.Create(kv.SubKeys["transform"]);
            visible = (bool)kv.SubKeys["visible"].Value;
            upAxis = (string)kv.SubKeys["upAxis"].Value;

            var children_ = (DmxValue[])kv.SubKeys["children"].Value;
            children = new DmeDag[children_.Length];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = new DmeDag(children_[i]);
            }
        }
    }
}
