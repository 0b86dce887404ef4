/*
 * Shows a recent-file title with known hand-pose file extensions removed. Matching ignores case
 * and follows the catalog's order.
 */
using cytaRia;

namespace dorvoVio.MruList
{
    public class HandPoseMruListEntry : MruListEntry
    {
        public override string Title
        {
            get
            {
                string title = base.Title;
                foreach (var fileType in (FileTypesGroupOfT<FileType>)HandPoseFileTypeCatalog.FileTypes)
                {
                    if (!title.EndsWith(fileType.Extension, System.StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // Stripping goes on through the rest of the catalog. A title with two stacked
                    // known extensions loses both when the inner one comes later in the catalog.
                    title = title.Substring(0, title.Length - fileType.Extension.Length);
                }

                return title;
            }
        }
    }
}
