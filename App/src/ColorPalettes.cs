/*
 * Holds a fixed set of SharpDX colours as static read-only fields: single accents, two colour
 * arrays, and three-colour ColorTriple bundles. RotateChannels derives variants of any colour by
 * reordering its red, green and blue channels, which gives up to six channel orders from one base
 * colour. ColorTriple only stores its three colours and returns them through getters, so a triple
 * never changes after construction.
 */
using SharpDX;

public static class ColorPalettes
{
    public static readonly Color MagentaAccent = Color.Magenta;
    public static readonly Color OrangeAccent = Color.Orange;
    public static readonly Color OrangeRedAccent = Color.OrangeRed;
    public static readonly Color RedAccent = Color.Red;
    public static readonly Color GreenAccent = Color.Green;
    public static readonly Color BlueAccent = Color.Blue;

    /// <summary>
    /// SlateTriple is kept apart from TriplePalettes, so indexing that array never yields it.
    /// </summary>
    public static readonly ColorTriple SlateTriple = new ColorTriple(Color.DarkSlateGray, Color.PaleGreen, Color.LightSlateGray);
    /// <summary>
    /// Three entries, so valid indices are 0 to 2; readonly fixes only the array reference, and its
    /// elements can still be reassigned.
    /// </summary>
    public static readonly ColorTriple[] TriplePalettes =
    {
        new ColorTriple(Color.Firebrick, Color.YellowGreen, Color.OrangeRed),
        new ColorTriple(Color.LimeGreen, Color.RoyalBlue, Color.YellowGreen),
        new ColorTriple(Color.SteelBlue, Color.Yellow, Color.RoyalBlue)
    };

    public static readonly Color SteelBlueAccent = Color.SteelBlue;

    public static readonly Color[] WarmPalette = new Color[]
    {
        Color.Wheat, Color.SandyBrown, Color.SteelBlue, Color.Pink, Color.YellowGreen, Color.Cyan, Color.DarkGray, Color.Olive
    };

    public static readonly Color[] SoftPalette = new Color[] { Color.Aquamarine, Color.MistyRose, Color.LightSkyBlue, Color.Khaki };

    public static readonly Color GreenYellowAccent = Color.GreenYellow;
    public static readonly Color GreenShade = Color.Green;
    public static readonly Color GreenYellowTone = Color.GreenYellow;

    public static readonly Color OrangeTone = Color.Orange;

    public static readonly Color RedTone = Color.Red;
    public static readonly Color BlueTone = Color.Blue;
    public static readonly Color LightBlueTone = Color.LightBlue;


    public static readonly Color BgraColor = Color.FromBgra(0x00ff8080);
    public static readonly Color OrangeAlt = Color.Orange;
    public static readonly Color MagentaAlt = Color.Magenta;


    public static readonly Color LightGreenTone = Color.LightGreen;
    public static readonly Color RedAlt = Color.Red;

    public static readonly Color LightGrayTone = Color.LightGray;


    public static readonly Color DarkGreenTone = Color.DarkGreen;
    public static readonly Color LightGreenAlt = Color.LightGreen;
    public static readonly Color DarkRedTone = Color.DarkRed;
    public static readonly Color RedSecond = Color.Red;

    /// <summary>
    /// Picks one of six channel orders from colorNumber % 6, so 7 behaves like 1 and swaps red and
    /// green, turning (255, 128, 0) into (128, 255, 0); a negative colorNumber gives a negative
    /// remainder in C#, no case matches, and the all-zero colour is returned.
    /// </summary>
    public static Color RotateChannels(Color color, int colorNumber)
    {
        // Starts with every channel, alpha included, at zero; only R, G and B are assigned below,
        // so every result has alpha 0, even for case 0.
        var result = new Color();

        switch (colorNumber % 6)
        {
            case 0:
                result.R = color.R;
                result.G = color.G;
                result.B = color.B;
                break;
            case 1:
                result.R = color.G;
                result.G = color.R;
                result.B = color.B;
                break;
            case 2:
                result.R = color.B;
                result.G = color.G;
                result.B = color.R;
                break;
            case 3:
                result.R = color.R;
                result.G = color.B;
                result.B = color.G;
                break;
            case 4:
                result.R = color.G;
                result.G = color.B;
                result.B = color.R;
                break;
            case 5:
                result.R = color.B;
                result.G = color.R;
                result.B = color.G;
                break;
        }

        return result;
    }

    public sealed class ColorTriple
    {
        private readonly Color mPrimary;

        private readonly Color mSecondary;

        private readonly Color mTertiary;

        /// <summary>
        /// Arguments are stored in order: the first becomes the primary, the second the secondary
        /// and the third the tertiary colour.
        /// </summary>
        public ColorTriple(Color backgroundColor, Color isPaintedColor, Color isBallDetectorColor)
        {
            this.mPrimary = backgroundColor;
            this.mSecondary = isPaintedColor;
            this.mTertiary = isBallDetectorColor;
        }


        public Color GetPrimary()
        {
            return this.mPrimary;
        }

        public Color GetSecondary()
        {
            return this.mSecondary;
        }

        public Color GetTertiary()
        {
            return this.mTertiary;
        }
    }
}
