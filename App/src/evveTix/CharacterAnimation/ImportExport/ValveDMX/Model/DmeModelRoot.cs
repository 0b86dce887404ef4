/*
 * Root element holding skeleton, animation list and export tags; it is built either empty and
 * named "root", or from the first root value of a resolved DMX document, and reports its class
 * name as DmeModel.
 */
namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    class DmeModelRoot : DmxElement
    {
        public DmeModel skeleton;
        public DmeAnimationList animationList; // Inludes clips
        public DmeExportTags exportTags = new DmeExportTags();

        public DmeModelRoot (): base()
        {
            name = "root";
            skeleton = new DmeModel();
        }

        public DmeModelRoot (DmxReferenceResolver doc) : base()
        {
            name = (string)doc.RootValues[0].SubKeys["name"].Value;
            skeleton = new DmeModel(doc.RootValues[0].SubKeys["skeleton"]);
        }

        public override string GetDmxClassName()
        {
            return "DmeModel";
        }

        /// <summary>
        /// Lets callers check for a skeleton key before using the document constructor, whose
        /// lookup would otherwise throw.
        /// </summary>
        public static bool HasSkeleton (DmxReferenceResolver doc)
        {
            return doc.RootValues[0].SubKeys.ContainsKey("skeleton");
        }
    }
}
