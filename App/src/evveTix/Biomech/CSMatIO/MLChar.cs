namespace evveTix.Biomech.CSMatIO.Types
{
	/// <summary>
	/// A MAT-file char array (class 4) of one row, written as 2-byte code units.
	/// </summary>
	public sealed class MLChar : ArrayTypeInfo
	{
		private readonly char[] chars;

		public MLChar(string name, string value)
			: base(name, new int[] { 1, value.Length }, 4, 0)
		{
			chars = value.ToCharArray();
			CellSize = 2;
		}

		public char[] ExportChar()
		{
			return chars;
		}

		public override string ContentToString()
		{
			return Name + " = '" + new string(chars) + "'";
		}
	}
}
