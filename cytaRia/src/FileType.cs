/*
 * Describes a file kind by display name and extension, builds file dialog filter text from it, and
 * tests or replaces a path's extension.
 */
using System.IO;

namespace cytaRia
{
	public class FileType
	{
		readonly string name;
		readonly string extension;

		public string Name{ get{ return name; } }
		public string Extension{ get{ return extension; } }

		public FileType( string name, string extension )
		{
			this.name = name;
			this.extension = extension;
		}

		internal const string FILTER_FORMAT_STRING = "{0} ({1})|{1}";
		internal const string ASTERISC = "*";

		public string FileDialogFilter
		{
			// With name "Text files" and extension ".txt" this yields "Text files (*.txt)|*.txt".
			get { return string.Format( FILTER_FORMAT_STRING, name, ( ASTERISC + extension ) ); }
		}

		public override string ToString()
		{
			return FileDialogFilter;
		}

		public bool IsMatchingExtension( string filePathName )
		{
			// Case-insensitive suffix test; a null path gives false.
			return ( filePathName != null && filePathName.EndsWith( extension, System.StringComparison.InvariantCultureIgnoreCase ) );
		}

		public string SetExtension( string filePathName )
		{
			// The stored extension is appended as is, dot included: "C:\docs\a.doc" with ".txt"
			// becomes "C:\docs\a.txt".
			return Path.Combine( Path.GetDirectoryName( filePathName ), Path.GetFileNameWithoutExtension( filePathName ) + extension );
		}
	}
}
