/*
 * Entries for a most-recently-used file list, each holding a path. An entry reports whether its
 * file exists, gives a display title and matches paths without regard to case. The hand-pose entry
 * also drops known file extensions from its title, and the target-character entry adds a
 * motion-profile string.
 */
using System;
using System.Windows;
using System.IO;

namespace ixmeDex.MruList
{
    public class MruListEntry
    {
        private string filePath;

        public string FilePath
        {
            get => filePath;
            set => filePath = value;
        }

        public bool FileExists => File.Exists(FilePath);

        public virtual string Title
        {
            get
            {
                try
                {
                    return Path.GetFileName(FilePath);
                }
                catch (Exception)
                {
                    // If the file name cannot be extracted, the full path is shown instead.
                    return FilePath;
                }
            }
        }

        public bool IsMatch(string filePath)
        {
            // The comparison ignores case, so two paths that differ only in letter case match.
            return string.Compare(FilePath, filePath, true) == 0;
        }
    }

    public class HandPoseMruListEntry : MruListEntry
    {
        public override string Title
        {
            get
            {
                var title = base.Title;

                // Checks each registered type in registry order and strips every extension that
                // matches the current end, so more than one can be removed. For example,
                // "pose.abc" with a registered ".abc" becomes "pose".
                foreach (var filetype in FileTypeRegistry2.AllFileTypes)
                {
                    if (!title.EndsWith(filetype.Extension, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    title = title.Substring(0, title.Length - filetype.Extension.Length);
                }

                return title;
            }
        }
    }

    public class TargetCharacterMruListEntry : MruListEntry
    {
        private string motionProfileData;

        public string MotionProfileData
        {
            get => motionProfileData;
            set => motionProfileData = value;
        }
    }
}
