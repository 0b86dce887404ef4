    /// <summary>
    /// Holds major, minor and patch numbers that cannot change after construction, because the
    /// setters are private and only the constructor calls them; no range checks are made, so
    /// negative values are kept as given.
    /// </summary>
    public sealed class SemanticVersion
    {
        private int _major;
        private int _minor;
        private int _patch;

        public SemanticVersion(int major, int minor, int patch)
        {
            SetMajor(major);
            SetMinor(minor);
            SetPatch(patch);
        }

        public int GetMajor()
        {
            return _major;
        }

        private void SetMajor(int value)
        {
            _major = value;
        }

        public int GetMinor()
        {
            return _minor;
        }

        private void SetMinor(int value)
        {
            _minor = value;
        }

        public int GetPatch()
        {
            return _patch;
        }

        private void SetPatch(int value)
        {
            _patch = value;
        }
    }
