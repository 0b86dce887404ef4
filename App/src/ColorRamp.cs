/*
 * Splits a fixed list of palette colors at a point set by Value. Each color before the split is
 * written through the encoder's indexer with the low pair's value, and each color after it with
 * the high pair's value. Bind must run before Fill, and Value can be changed between Fill calls.
 */
using System;
using SharpDX;

public sealed class ColorRamp
{
    //========================================================================
    // Fields

    private Color[] colors;

    private PaletteEncoder encoder;

    private ColorPair lowColor;

    private ColorPair highColor;

    private float level;

    //========================================================================
    // Constructors
    public ColorRamp(Color[] colors)
    {
        this.colors = colors;
    }

    //========================================================================
    // Properties
    public float Value
    {
        get
        {
            return this.level;
        }
        set
        {
            this.level = value;
        }
    }

    //========================================================================
    // Methods
    public void Bind(PaletteEncoder encoder, ColorPair lowColor, ColorPair highColor)
    {
        this.encoder = encoder;
        this.lowColor = lowColor;
        this.highColor = highColor;
    }

    public void Fill()
    {
        // Value is treated as a level in [-1, 1] and mapped onto 0..Length colors. Level -1 paints
        // all colors high and level 1 paints all low. Math.Round rounds halves to even, so with 5
        // colors and level 0 the product 2.5 gives 2 low colors.
        int num = (int)Math.Round((double)((this.level + 1f) * 0.5f * colors.Length));
        for (int i = 0; i < num; i++)
        {
            this.encoder[this.colors[i]] = this.lowColor.Value;
        }
        for (int j = num; j < this.colors.Length; j++)
        {
            this.encoder[this.colors[j]] = this.highColor.Value;
        }
    }
}
