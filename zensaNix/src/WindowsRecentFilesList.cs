using System.Collections.Generic;
using System.Linq;
using System.Windows.Shell;

namespace zensaNix
{
    /// <summary>
    /// Keeps the application's recent files in the Windows jump list of the taskbar button.
    /// </summary>
    public static class WindowsRecentFilesList
    {
        public static void Add(string path)
        {
            JumpList.AddToRecentCategory(path);
        }

        /// <summary>
        /// Adds the files oldest first, so the first one of the list ends on top.
        /// </summary>
        public static void Sync(IEnumerable<string> paths)
        {
            foreach (string path in paths.Reverse())
                Add(path);
        }
    }
}
