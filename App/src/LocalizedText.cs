/*
 * Provides user-facing text by looking up fixed numeric ids in ResourceStrings4 and, where a
 * method takes arguments, inserting them with string.Format or concatenation. Nothing is cached
 * here, so every call goes back to ResourceStrings4. Several methods share the same pair of
 * strings chosen by a bool flag, so changing one of those resources changes all of them.
 */
using cytaRia;

internal sealed class LocalizedText
{
    public static string FormatStringArg(string value)
    {
        // string.Format throws FormatException if the looked-up text refers to an index above {0},
        // since only one argument is given.
        return string.Format(ResourceStrings4.GetString(-194516042), value);
    }

    public static string GetTextA()
    {
        // Returns the resource text as it is, with no formatting, so any braces in it stay
        // literal.
        return ResourceStrings4.GetString(-194516026);
    }

    public static string GetTextB()
    {
        return ResourceStrings4.GetString(-194515992);
    }

    public static string FormatStringArgAlt(string value)
    {
        return string.Format(ResourceStrings4.GetString(-194516469), value);
    }

    public static string FormatStringArgB(string value)
    {
        return string.Format(ResourceStrings4.GetString(-194516444), value);
    }

    public static string FormatStringArgC(string value)
    {
        return string.Format(ResourceStrings4.GetString(-194516340), value);
    }

    public static string FormatEmptyA()
    {
        // Formatting with no arguments still parses the text: doubled braces collapse to single
        // ones, and any {0} placeholder throws FormatException.
        return string.Format(ResourceStrings4.GetString(-194516313));
    }

    public static string FormatEmptyB()
    {
        return string.Format(ResourceStrings4.GetString(-194516265));
    }

    public static string FormatEmptyC()
    {
        return string.Format(ResourceStrings4.GetString(-194517753));
    }

    public static string FormatEmptyD()
    {
        return string.Format(ResourceStrings4.GetString(-194517686));
    }

    public static string FormatStringArgD(string value)
    {
        return string.Format(ResourceStrings4.GetString(-194517648), value);
    }

    public static string FormatEmptyE()
    {
        return string.Format(ResourceStrings4.GetString(-194517587));
    }

    public static string FormatEmptyF()
    {
        return string.Format(ResourceStrings4.GetString(-194517525));
    }

    public static string FormatCountPlural(int count, bool plural)
    {
        // The flag, not count, picks which of the two shared strings fills the second slot, so
        // count 1 with plural true still gets the string for true.
        return string.Format(ResourceStrings4.GetString(-194517994), count, plural ? ResourceStrings4.GetString(-194517763) : ResourceStrings4.GetString(-194517777));
    }

    public static string GetTextC()
    {
        return ResourceStrings4.GetString(-194517247);
    }

    public static string FormatIntArg(int value)
    {
        // string.Format uses the current culture for value unless the template gives its own
        // format.
        return string.Format(ResourceStrings4.GetString(-194517030), value);
    }

    public static string FormatIntArgB(int value)
    {
        return string.Format(ResourceStrings4.GetString(-194517503), value);
    }

    public static string GetTextD()
    {
        return ResourceStrings4.GetString(-194517454);
    }

    public static string GetTextE()
    {
        return ResourceStrings4.GetString(-194517374);
    }

    public static string GetTextF()
    {
        return ResourceStrings4.GetString(-194518689);
    }

    public static string GetTextWithSuffix()
    {
        // Reuses GetTextE rather than a separate id, so both texts change together.
        return ResourceStrings4.GetString(-194518531) + GetTextE();
    }

    public static string GetTextG()
    {
        return ResourceStrings4.GetString(-194518923);
    }

    public static string FormatIntConcat(int value)
    {
        // value.ToString() uses the current culture's number format, for example its negative
        // sign.
        return ResourceStrings4.GetString(-194518202) + value.ToString() + ResourceStrings4.GetString(-194518159);
    }

    public static string GetTextH()
    {
        return ResourceStrings4.GetString(-194518104);
    }

    public static string GetTextI()
    {
        return ResourceStrings4.GetString(-194518067);
    }

    public static string GetTextJ()
    {
        return ResourceStrings4.GetString(-194518022);
    }

    public static string GetTextK()
    {
        return ResourceStrings4.GetString(-194518504);
    }

    public static string FormatCountPluralB(int count, bool plural)
    {
        // Makes the same flag-driven choice between the shared pair as FormatCountPlural, but with
        // a different template.
        return string.Format(ResourceStrings4.GetString(-194518477), count, plural ? ResourceStrings4.GetString(-194517763) : ResourceStrings4.GetString(-194517777));
    }

    public static string GetTextL()
    {
        return ResourceStrings4.GetString(-194518396);
    }

    public static string GetTextIntArg(int value)
    {
        return ResourceStrings4.GetString(-194518307);
    }

    public static string GetTextM()
    {
        return ResourceStrings4.GetString(-194511534);
    }

    public static string GetTextN()
    {
        return ResourceStrings4.GetString(-194511454);
    }

    public static string GetTextO()
    {
        return ResourceStrings4.GetString(-194511372);
    }

    public static string GetTextP()
    {
        return ResourceStrings4.GetString(-194511821);
    }

    public static string GetTextQ()
    {
        return ResourceStrings4.GetString(-194511007);
    }

    public static string GetTextR()
    {
        return ResourceStrings4.GetString(-194510932);
    }

    public static string GetTextS()
    {
        return ResourceStrings4.GetString(-194510888);
    }

    public static string GetTextT()
    {
        return ResourceStrings4.GetString(-194511346);
    }

    public static string GetTextU()
    {
        return ResourceStrings4.GetString(-194511325);
    }

    public static string GetTextV()
    {
        return ResourceStrings4.GetString(-194511280);
    }

    public static string FormatCountNoun(int count)
    {
        // The extra text is added only when count > 1: count 2 gets it, while 1, 0 and negative
        // counts get an empty string.
        return string.Format(ResourceStrings4.GetString(-194512560), count, count > 1 ? ResourceStrings4.GetString(-194522148) : string.Empty);
    }

    public static string GetTextW()
    {
        return ResourceStrings4.GetString(-194512510);
    }

    public static string GetTextX()
    {
        return ResourceStrings4.GetString(-194512458);
    }

    public static string GetTextY()
    {
        return ResourceStrings4.GetString(-194512388);
    }

    public static string GetTextZ()
    {
        return ResourceStrings4.GetString(-194512864);
    }

    public static string GetTextAa()
    {
        return ResourceStrings4.GetString(-194512747);
    }

    public static string FormatIndexed(int index)
    {
        // The index is passed twice, so the template may use it at both {0} and {1}, and both
        // always hold the same value.
        return string.Format(ResourceStrings4.GetString(-194511957), index, index);
    }

    public static string FormatIndexedB(int index)
    {
        return string.Format(ResourceStrings4.GetString(-194511886), index, index);
    }

    public static string GetTextAb()
    {
        return ResourceStrings4.GetString(-194512316);
    }

    public static string GetTextAc()
    {
        return ResourceStrings4.GetString(-194512249);
    }

    public static string FormatPluralWithCount(int count, bool plural)
    {
        // The flag picks the noun as well as the string passed to Formatter.ToPluralIfNeeded, so
        // both change together when it flips.
        string noun = plural ? ResourceStrings4.GetString(-194513658) : ResourceStrings4.GetString(-194550317);
        // count goes both to the template and to Formatter.ToPluralIfNeeded, whose result fills
        // the template's second slot.
        return string.Format(ResourceStrings4.GetString(-194512176), count, Formatter.ToPluralIfNeeded(count, noun, plural ? ResourceStrings4.GetString(-194517763) : ResourceStrings4.GetString(-194517777)));
    }

    public static string FormatIntArgC(int value)
    {
        return string.Format(ResourceStrings4.GetString(-194513623), value);
    }

    public static string FormatTwoInts(int first, int second)
    {
        // first fills {0} and second fills {1}, so swapping the arguments swaps their places in
        // the text.
        return string.Format(ResourceStrings4.GetString(-194513580), first, second);
    }

    public static string GetTextAd()
    {
        // Like the FormatEmpty methods, this formats with no arguments, so only brace escapes are
        // processed.
        return string.Format(ResourceStrings4.GetString(-194513505));
    }
}
