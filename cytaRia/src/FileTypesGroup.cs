namespace cytaRia
{
	// This class exists mostly to avoid the redundant '< FileType >' parameter on creation.
	public class FileTypesGroup : FileTypesGroupOfT< FileType >
	{
		/// <summary>
		/// Items keep the given order, which is the order of the dialog filter entries.
		/// </summary>
		public FileTypesGroup( string name, params FileType[] fileTypes ) : base( name, fileTypes ) { }
	}
}
