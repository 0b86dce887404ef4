using SharpDX;

/// <summary>
/// One palette slot of the actor texture: Key is the colour that stands in the source image, Value
/// the colour it is drawn with. Once registered with an encoder, each new Value goes into it.
/// </summary>
public sealed class ColorPair
{
    private PaletteEncoder encoder;

    private Color value;

    public ColorPair(Color key, Color value)
    {
        Key = key;
        this.value = value;
    }

    public Color Key { get; }

    public Color Value
    {
        get { return value; }
        set
        {
            this.value = value;
            encoder[Key] = value;
        }
    }

    /// <summary>
    /// Registers the pair with the encoder and writes the current value into it.
    /// </summary>
    public void Register(PaletteEncoder encoder)
    {
        this.encoder = encoder;
        encoder[Key] = value;
    }
}
