/// <summary>
/// Groups string keys fetched from ResourceStrings4 by integer id: ten shader keys and one texture
/// key. Each nested class resolves its values in static initializers on first access, so a lookup
/// failure surfaces then as a type-initialization exception.
/// </summary>
internal static class LookupKeys
{
    public static class ShaderKeys
    {
        public static readonly string LookupKey1 = ResourceStrings4.GetString(-194607137);
        public static readonly string LookupKey2 = ResourceStrings4.GetString(-194607133);
        public static readonly string LookupKey3 = ResourceStrings4.GetString(-194607607);
        public static readonly string LookupKey4 = ResourceStrings4.GetString(-194607589);
        public static readonly string LookupKey5 = ResourceStrings4.GetString(-194607570);
        public static readonly string LookupKey6 = ResourceStrings4.GetString(-194607561);
        public static readonly string LookupKey7 = ResourceStrings4.GetString(-194607526);
        public static readonly string LookupKey8 = ResourceStrings4.GetString(-194607518);
        public static readonly string LookupKey9 = ResourceStrings4.GetString(-194607498);
        public static readonly string LookupKey10 = ResourceStrings4.GetString(-194607462);
    }

    public static class TextureKeys
    {
        public static readonly string LookupKey11 = ResourceStrings4.GetString(-194607159);
    }
}
