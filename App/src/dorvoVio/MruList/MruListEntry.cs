using System;
using System.IO;

namespace dorvoVio.MruList
{
  /// <summary>
  /// One file in the most-recently-used file list
  /// </summary>
  public class MruListEntry
  {
    /// <summary>
    /// The full path to the file
    /// </summary>
    public string FilePath { get; set; }

    /// <summary>
    /// True if the file can be found on disk
    /// </summary>
    public bool FileExists
    {
      get { return File.Exists(FilePath); }
    }

    /// <summary>
    /// The title (for use in the menu etc.)
    /// </summary>
    public virtual string Title
    {
      get
      {
        try
        {
          // Invalid path characters make GetFileName throw; the catch then shows the whole path
          // instead.
          return Path.GetFileName(FilePath);
        }
        catch (Exception)
        {
          return FilePath;
        }
      }
    }

    /// <summary>
    /// Check if this entry is for the given file
    /// </summary>
    public bool IsMatch(string filePath)
    {
      // Case is ignored using the current culture, and two null paths count as a match.
      return String.Compare(FilePath, filePath, true) == 0;
    }
  }
}
