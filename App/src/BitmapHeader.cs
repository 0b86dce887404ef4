/*
 * Holds the header values of a bitmap in plain fields, read through public getters and written
 * through protected-internal setters, so only code in the same assembly fills a header in. The
 * class is sealed, so no derived type adds writers. Two methods derive values instead of returning
 * a field. GetKindCombination folds the primary and secondary kinds into one combination value,
 * and ComputeRowSize turns width, bits per pixel and the extra byte count into a byte size. The
 * palette list is created with the header and handed out by reference, so callers fill it in
 * place.
 */
using System.Collections.Generic;
using System.Drawing;

public sealed class BitmapHeader {
    private byte extraBytes;
    private HeaderLayout layout;
    private HeaderEncoding encoding;
    private short planeCount;
    private short width;
    private byte bitsPerPixel;
    private short horizontalDpi;
    private short verticalDpi;
    private short colorsUsed;
    private short importantColors;
    private byte bitDepth;
    private byte channelCount;
    private byte alphaBits;
    /// <summary>
    /// Both kinds start as Unknown, so GetKindCombination returns None until both setters have run.
    /// </summary>
    private PrimaryKind primaryKind = PrimaryKind.Unknown;
    private SecondaryKind secondaryKind = SecondaryKind.Unknown;
    private string description = string.Empty;
    /// <summary>
    /// This list is never replaced, and GetPalette returns this same list, so entries one caller
    /// adds are seen by every later caller.
    /// </summary>
    private List<Color> palette = new List<Color>();

    public BitmapHeader() {
    }

    public byte GetExtraBytes() {
        return this.extraBytes;
    }

    protected internal void SetExtraBytes(byte value) {
        this.extraBytes = value;
    }

    public HeaderLayout GetLayout() {
        return this.layout;
    }

    protected internal void SetLayout(HeaderLayout value) {
        this.layout = value;
    }

    public HeaderEncoding GetEncoding() {
        return this.encoding;
    }

    protected internal void SetEncoding(HeaderEncoding value) {
        this.encoding = value;
    }

    public short GetPlaneCount() {
        return this.planeCount;
    }

    protected internal void SetPlaneCount(short value) {
        this.planeCount = value;
    }

    public short GetWidth() {
        return this.width;
    }

    protected internal void SetWidth(short value) {
        this.width = value;
    }

    public byte GetBitsPerPixel() {
        return this.bitsPerPixel;
    }

    protected internal void SetBitsPerPixel(byte value) {
        this.bitsPerPixel = value;
    }

    public short GetHorizontalDpi() {
        return this.horizontalDpi;
    }

    protected internal void SetHorizontalDpi(short value) {
        this.horizontalDpi = value;
    }

    public short GetVerticalDpi() {
        return this.verticalDpi;
    }

    protected internal void SetVerticalDpi(short value) {
        this.verticalDpi = value;
    }

    public short GetColorsUsed() {
        return this.colorsUsed;
    }

    protected internal void SetColorsUsed(short value) {
        this.colorsUsed = value;
    }

    public short GetImportantColors() {
        return this.importantColors;
    }

    protected internal void SetImportantColors(short value) {
        this.importantColors = value;
    }

    public byte GetBitDepth() {
        return this.bitDepth;
    }

    protected internal void SetBitDepth(byte value) {
        this.bitDepth = value;
    }

    protected internal byte GetChannelCount() {
        return this.channelCount;
    }

    protected internal void SetChannelCount(byte value) {
        this.channelCount = value;
    }

    public KindCombination GetKindCombination() {
        // If either kind is still Unknown the result is None, whatever the other kind holds,
        // before any pair is tested.
        if (this.primaryKind == PrimaryKind.Unknown || this.secondaryKind == SecondaryKind.Unknown) {
            return KindCombination.None;
        }
        if (this.primaryKind == PrimaryKind.Normal && this.secondaryKind == SecondaryKind.Reversed) {
            return KindCombination.ReversedSecondary;
        }
        if (this.primaryKind == PrimaryKind.Normal && this.secondaryKind == SecondaryKind.Normal) {
            return KindCombination.NormalBoth;
        }
        if (this.primaryKind == PrimaryKind.Reversed && this.secondaryKind == SecondaryKind.Reversed) {
            return KindCombination.ReversedBoth;
        }
        // Reaching here means neither kind is Unknown and the pair matched none of the three tests
        // above, for example a reversed primary with a normal secondary.
        return KindCombination.ReversedPrimary;
    }

    public PrimaryKind GetPrimaryKind() {
        return this.primaryKind;
    }

    protected internal void SetPrimaryKind(PrimaryKind value) {
        this.primaryKind = value;
    }

    public SecondaryKind GetSecondaryKind() {
        return this.secondaryKind;
    }

    protected internal void SetSecondaryKind(SecondaryKind value) {
        this.secondaryKind = value;
    }

    public byte GetAlphaBits() {
        return this.alphaBits;
    }

    protected internal void SetAlphaBits(byte value) {
        this.alphaBits = value;
    }

    public string GetDescription() {
        return this.description;
    }

    protected internal void SetDescription(string value) {
        this.description = value;
    }

    public List<Color> GetPalette() {
        return this.palette;
    }

    /// <summary>
    /// Starts from a fixed 18 bytes plus extraBytes, then adds width times a per-pixel byte count
    /// taken from bitsPerPixel. For example, width 100 at 24 bits with 2 extra bytes gives 18 + 2 +
    /// 300 = 320.
    /// </summary>
    public int ComputeRowSize() {
        int size = 18 + this.extraBytes;
        int bytes = 0;
        switch (this.bitsPerPixel) {
            case 15:
            case 16:
                bytes = 2;
                break;
            case 24:
                bytes = 3;
                break;
            case 32:
                bytes = 4;
                break;
        }
        // Any bit count not listed, such as 8, leaves bytes at 0, so the size stays 18 plus
        // extraBytes whatever the width.
        size += this.width * bytes;
        return size;
    }

    /// <summary>
    /// Uses bitDepth, not bitsPerPixel, with integer division: a depth of 15 gives 1, and any depth
    /// below 8 gives 0.
    /// </summary>
    public int GetBytesPerPixel() {
        return this.bitDepth / 8;
    }
}
