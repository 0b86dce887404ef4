namespace cytaRia {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Utility class for working with pathnames.
    /// </summary>
    public static class PathUtils {
        /// <summary>
        /// Returns the string path with fromDirectory replaced by toPath.
        /// </summary>
        /// <param name="fromDirectory">
        /// The source path the string should be relative to e.g. from path is a file then it MUST be a directory
        /// </param>
        /// <param name="toPath">
        /// The destination path the string should be relative to
        /// </param>
        /// <returns>
        /// A path string that is now relative to toPath e.g
        /// RelativePathTo(@"c:\dev\depot\12.1\src\ndp\clr\src\bcl", @"c:\dev\depot\12.1\src\ndp\clr\src\inc")
        /// returns @"..\..\inc" one up two over then down into inc (on my machine).
        /// 
        /// fromDirectory == null or toPath == null then we throw ArgumentNullException
        /// both paths are rooted and the roots are different e.g. c: vs z: we return toPath
        /// Either of the paths are relative and resulting path is bad e.g.:
        /// fromDirectory = @"bar\baz"
        /// toPath = @"foo" we would return @"..\..\foo" which is bad, as there is no
        /// way to know if this is correct since both paths are relative (guessing only 2 down) 
        /// so instead we return the original path @"foo" since that "could" be correct.
        /// </returns>
        public static string RelativePathTo(string fromDirectory, string toPath) {
            if (fromDirectory == null) {
                throw new ArgumentNullException("fromDirectory");
            }

            if (toPath == null) {
                throw new ArgumentNullException("toPath");
            }

            if (Path.IsPathRooted(fromDirectory) && Path.IsPathRooted(toPath) && String.Compare(Path.GetPathRoot(fromDirectory), Path.GetPathRoot(toPath), true) != 0) {
                // not the same root so return toPath in this case we could return either but both are as bad
                return toPath;
            }

            List<string> relativePath = new List<string>();
            string[] fromDirectories = SplitPath(fromDirectory);
            string[] toDirectories = SplitPath(toPath);
            int length = Math.Min(fromDirectories.Length, toDirectories.Length);
            int lastCommonRoot = -1;

            // find common root
            for (int i = 0; i < length; i++) {
                if (string.Compare(fromDirectories[i], toDirectories[i], true) != 0)
                    break;

                lastCommonRoot = i;
            }

            // The drive root is element 0, so no match here means the two paths have nothing in
            // common and toPath is returned as given.
            if (lastCommonRoot == -1)
                return toPath;

            // Empty elements come from a trailing separator, as in "c:\a\" splitting to "c:", "a",
            // "" and they must not add an extra "..".
            for (int i = lastCommonRoot + 1; i < fromDirectories.Length; i++) {
                if (fromDirectories[i].Length > 0)
                    relativePath.Add("..");
            }

            // The remaining elements of toPath are appended as they stand, so a trailing separator
            // on toPath shows up as a trailing separator in the result.
            for (int i = lastCommonRoot + 1; i < toDirectories.Length; i++)
                relativePath.Add(toDirectories[i]);

            var filenameSplitter = Path.DirectorySeparatorChar;

            // Example: from "c:\a\b" and to "c:\a\c\d" share "c:" and "a", giving one ".." then
            // "c" and "d", joined as "..\c\d".
            return string.Join(filenameSplitter.ToString(), relativePath);
        }

        private static string[] SplitPath(string path) {
            // GetFullPath resolves relative input against the current directory, so both sides are
            // compared as absolute paths with "." and ".." already removed.
            return Path.GetFullPath(path).Split(new[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar});
        }

        /// <summary>
        /// Indicates if the specified pathname seems to be a valid fully-qualified pathname.
        /// </summary>
        /// <param name="pathname">Pathname to be tested whether it is valid.</param>
        /// <returns>True if the specified pathname seems to be a valid fully-qualified pathname.</returns>
        public static bool IsValidFullPathname(string pathname) {
            if (string.IsNullOrEmpty(pathname))
                // Null or empty path is definitely not valid.
                return false;

            try {
                // The FileInfo is built only so that its constructor throws on malformed input;
                // the object itself is discarded.
                new FileInfo(pathname);
                // A path can be well formed and still not rooted, as with "dir\file.txt", and such
                // a path is reported as not valid.
                return Path.IsPathRooted(pathname);
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
