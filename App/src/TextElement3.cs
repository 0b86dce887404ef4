    /// <summary>
    /// Abstract XML-serializable base that stores one string through GetText and SetText;
    /// subclasses supply a matrix.
    /// </summary>
    abstract class TextElement3 : XmlSerializable
    {
        private string _type;
		public abstract SharpDX.Matrix GetMatrix ();
        public string GetText()
        {
            return _type;
        }
        public void SetText(string value)
        {
            _type = value;
        }
    }
