/*
 * Groups file types under one name as a read-only list and builds dialog filter strings from them.
 * ToString produces one filter entry covering every extension of the group. SaveFileDialogFilter
 * lists each type as its own entry. OpenFileDialogFilter puts the combined entry in front of the
 * individual ones. MatchExtension picks the first type, in constructor order, whose extension ends
 * the given path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace cytaRia
{
	/// <summary>
	/// <see cref="http://msdn.microsoft.com/en-us/library/ff405827.aspx"/>
	/// Filter: "Text files (*.txt)|*.txt|All files (*.*)|*.*
	/// </summary>
	public class FileTypesGroupOfT< T > : IReadOnlyList< T >
		where T : FileType
	{
		readonly string name;
		readonly IReadOnlyList< T > items;

		const string FILTER_EXTENSIONS_SEPARATOR = ";";
		const string FILTER_ITEMS_SEPARATOR = "|";

		public string Name{ get{ return name; } }

		public FileTypesGroupOfT( string name, params T[] fileTypes )
		{
			this.name = name;
			// The params array is stored without copying, so later changes to a caller-supplied
			// array show through the list.
			this.items = fileTypes;
		}

		public bool IsMatchExtension( string filePathName )
		{
			return ( MatchExtension( filePathName ) != null );
		}

		public T MatchExtension( string filePathName )
		{
			// Returns null when no type matches, because T is a class.
			return this.items.FirstOrDefault( item => item.IsMatchingExtension( filePathName ) );
		}

		public override string ToString()
		{
			// With name "Images" and types ".jpg" and ".png" this yields "Images
			// (*.jpg;*.png)|*.jpg;*.png".
			return string.Format( "{0} ({1})|{1}", name, string.Join( FILTER_EXTENSIONS_SEPARATOR, this.items.Select( item => ( FileType.ASTERISC + item.Extension ) ) ) );
		}

		/// <summary>
		/// <see cref="http://msdn.microsoft.com/en-us/library/ff405827.aspx"/>
		/// Filter: "Text files (*.txt)|*.txt|All files (*.*)|*.*
		/// Filter: "Command and text files (*.bat)|*.bat|All files (*.*)|*.*
		/// Filter: "Image files (*.jpg)|*.jpg|All files (*.*)|*.*
		/// Filter: "Office Files|*.doc;*.xls;*.ppt|Word Documents|*.doc|Excel Worksheets|*.xls|PowerPoint Presentations|*.ppt|All Files|(*.*)"
		/// </summary>
		public string SaveFileDialogFilter
		{
			// For types named "JPEG" and "PNG" this yields "JPEG (*.jpg)|*.jpg|PNG (*.png)|*.png".
			get { return ( string.Join( FILTER_ITEMS_SEPARATOR, this.items.Select( item => item.FileDialogFilter ) ) ); }
		}

		public string OpenFileDialogFilter
		{
			get
			{
				// The combined entry comes first, so the open dialog starts on the filter that
				// shows all of the group's extensions at once.
				return ( string.Join( FILTER_ITEMS_SEPARATOR, new[] { this.ToString(), this.SaveFileDialogFilter } ) );
			}
		}

		#region IReadOnlyList< T >

		public T this[ int index ]
		{
			get { return items[ index ]; }
		}

		public int Count
		{
			get { return items.Count; }
		}

		public IEnumerator< T > GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion
	}
}
