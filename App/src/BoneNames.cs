/// <summary>
/// Holds twenty-two lookup keys as static read-only strings, each filled from
/// ResourceStrings4.GetString with its own integer argument. The field initialisers run once,
/// before any field is first read, and the values then stay fixed for the life of the process. The
/// class has no methods; callers simply read the fields by name. Nothing here checks what GetString
/// returns, so a null or empty result would be stored as it is. Changing an argument changes which
/// stored string a field holds.
/// </summary>
internal static class BoneNames
{
   public static readonly string LookupKey01 = ResourceStrings4.GetString(-194554511);

   public static readonly string LookupKey02 = ResourceStrings4.GetString(-194554467);

   public static readonly string LookupKey03 = ResourceStrings4.GetString(-194554485);

   public static readonly string LookupKey04 = ResourceStrings4.GetString(-194554523);

   public static readonly string LookupKey05 = ResourceStrings4.GetString(-194554518);

   public static readonly string LookupKey06 = ResourceStrings4.GetString(-194554529);

   public static readonly string LookupKey07 = ResourceStrings4.GetString(-194548306);

   public static readonly string LookupKey08 = ResourceStrings4.GetString(-194548290);

   public static readonly string LookupKey09 = ResourceStrings4.GetString(-194548274);

   public static readonly string LookupKey10 = ResourceStrings4.GetString(-194548259);

   public static readonly string LookupKey11 = ResourceStrings4.GetString(-194548247);

   public static readonly string LookupKey12 = ResourceStrings4.GetString(-194548231);

   public static readonly string LookupKey13 = ResourceStrings4.GetString(-194548727);

   public static readonly string LookupKey14 = ResourceStrings4.GetString(-194548712);

   public static readonly string LookupKey15 = ResourceStrings4.GetString(-194548716);

   public static readonly string LookupKey16 = ResourceStrings4.GetString(-194548703);

   public static readonly string LookupKey17 = ResourceStrings4.GetString(-194548675);

   public static readonly string LookupKey18 = ResourceStrings4.GetString(-194548663);

   public static readonly string LookupKey19 = ResourceStrings4.GetString(-194548668);

   public static readonly string LookupKey20 = ResourceStrings4.GetString(-194548655);

   public static readonly string LookupKey21 = ResourceStrings4.GetString(-194548627);

   public static readonly string LookupKey22 = ResourceStrings4.GetString(-194548615);
}
