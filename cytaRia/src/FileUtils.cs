/*
 * Opens files and folders through the Windows shell and parses INI files. ReadIniFile is a lazy
 * iterator over File.ReadLines. It collects each section's trimmed key/value pairs and yields them
 * as an IniFileSection when the next header or the end of the file is reached. The file therefore
 * stays open during enumeration, and format errors surface only while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace cytaRia
{
	public static class FileUtils
	{
		public static void OpenContainingFolder( string filePath )
		{
			// Relative paths are resolved against the current directory before being handed to
			// Explorer.
			filePath = Path.GetFullPath( filePath );
			if( File.Exists( filePath ) )
			{
				// /select opens the parent folder with the file highlighted; a path that is not an
				// existing file gets its directory opened with /root instead.
				Process.Start( "explorer.exe", string.Format( "/select,\"{0}\"", filePath ) );
			}
			else
			{
				Process.Start( "explorer.exe", string.Format( "/root,\"{0}\"", Path.GetDirectoryName( filePath ) ) );
			}
		}

		public static void OpenByOS( string filePath )
		{
			filePath = Path.GetFullPath( filePath );
			Process.Start( filePath );
		}

		/// <summary>
		/// Reads an .INI file.
		/// </summary>
		/// <returns>
		/// An enumerable of IGrouping&lt;string, KeyValuePair&lt;string, string&gt;&gt; - i.e., a block separating enumerable of
		/// enumerables of key/value pairs, separated by block names.
		///
		/// Note: Usage of ValueTuple is too overkill.
		/// </returns>
		public static IEnumerable< IGrouping< string, KeyValuePair< string, string > > > ReadIniFile( string path )
		{
			string currentSectionName = null;
			var currentValues = new List< KeyValuePair< string, string > >();

			int lineNumber = 0;
			// lineNumber counts every line, blank ones included, so error messages give the
			// 1-based position in the file.
			foreach( string line in File.ReadLines( path ) )
			{
				++lineNumber;
				if( String.IsNullOrWhiteSpace( line ) )
				{
					continue;
				}

				// First cannot throw here: blank lines were skipped above, so at least one
				// non-whitespace character exists.
				char firstMeaningfulChar = line.First( c => !char.IsWhiteSpace( c ) );
				switch( firstMeaningfulChar )
				{
					// Only lines whose first non-blank character is ';' are comments; a ';' later
					// in a value line stays part of the value.
					case ';':
					{
						break; // Comment line
					}
					case '[':
					{
						if( currentSectionName != null )
						{
							// ToArray copies the pairs because the list is cleared and reused for
							// the next section. A section with no values is still yielded, empty.
							yield return new IniFileSection( currentSectionName, currentValues.ToArray() );
							currentSectionName = null;
							currentValues.Clear();
						}

						int startSectionIndex = line.IndexOf( '[' );
						// The search starts at the '[', so a ']' before it is ignored. Example: "
						// [ Main ]  " gives section "Main", while "[Main] x" is rejected below.
						int endSectionIndex = line.IndexOf( ']', startSectionIndex );
						if( endSectionIndex < 0 )
						{
							throw new FormatException( string.Format( "Line {0}: Expected ']' while reading section name.", lineNumber ) );
						}

						if( line.Skip( endSectionIndex + 1 ).Any( c => !char.IsWhiteSpace( c ) ) )
						{
							throw new FormatException( string.Format( "Line {0}: Non-whitespace characters after section name.", lineNumber ) );
						}

						currentSectionName = line.Substring( startSectionIndex + 1, endSectionIndex - startSectionIndex - 1 ).Trim();
						if( currentSectionName.Length == 0 )
						{
							throw new FormatException( string.Format( "Line {0}: Empty section name.", lineNumber ) );
						}

						break;
					}
					default:
					{
						if( currentSectionName == null )
						{
							throw new FormatException( string.Format( "Line {0}: Value line before any section.", lineNumber ) );
						}

						// Only the first '=' splits, so "url=a=b" gives key "url" and value "a=b".
						// Duplicate keys are kept in order, and a repeated section name produces a
						// separate group.
						int separatorIndex = line.IndexOf( '=' );
						if( separatorIndex < 0 )
						{
							throw new FormatException( string.Format( "Line {0}: No '=' in value line.", lineNumber ) );
						}

						string key = line.Substring( 0, separatorIndex ).Trim();
						string value = line.Substring( separatorIndex + 1 ).Trim();
						currentValues.Add( new KeyValuePair< string, string >( key, value ) );

						break;
					}
				}
			}

			// Flushes the last section, which has no following header to trigger it.
			if( currentSectionName != null )
			{
				yield return new IniFileSection( currentSectionName, currentValues.ToArray() );
			}
		}

		/// <summary>
		/// Read-only grouping of one section's pairs, keyed by section name.
		/// </summary>
		class IniFileSection : IGrouping< string, KeyValuePair< string, string > >
		{
			public IniFileSection( string sectionName, IEnumerable< KeyValuePair< string, string > > values )
			{
				this.Key = sectionName;
				this.values = values;
			}

			public string Key{ get; }
			private readonly IEnumerable< KeyValuePair< string, string > > values;

			public IEnumerator< KeyValuePair< string, string > > GetEnumerator()
			{
				return values.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return values.GetEnumerator();
			}
		}
	}
}
