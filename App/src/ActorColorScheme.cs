/// <summary>
/// Holds an actor's part colors as eleven color pairs and three color ramps of fixed colors. The
/// constructor registers every pair with one PaletteEncoder, then binds each ramp to two pairs:
/// shirt length to shirt and pants, short sleeve to shirt and arms, long sleeve to arms and hands.
/// ApplyAppearance then copies an ActorAppearance's colors and lengths into those pairs and ramps
/// and fills the ramps. Because the constructor requires the encoder, an instance always has its
/// registrations and bindings in place before ApplyAppearance can be called.
/// </summary>
public sealed class ActorColorScheme
{
    public readonly ColorPair HandsColors = new ColorPair(new SharpDX.Color(255, 255, 0, 255), new SharpDX.Color(214, 180, 159, 255));
    public readonly ColorPair HeadColors = new ColorPair(new SharpDX.Color(255, 153, 153, 255), new SharpDX.Color(214, 180, 159, 255));
    public readonly ColorPair HeadShadeDark = new ColorPair(new SharpDX.Color(24, 36, 92, 255), new SharpDX.Color(170, 143, 126, 255));
    public readonly ColorPair HeadShadeLight = new ColorPair(new SharpDX.Color(65, 230, 89, 255), new SharpDX.Color(170, 143, 126, 255));
    public readonly ColorPair HeadShadeMid = new ColorPair(new SharpDX.Color(129, 116, 145, 255), new SharpDX.Color(170, 143, 126, 255));

    public readonly ColorPair ShirtColors = new ColorPair(new SharpDX.Color(0, 255, 0, 255), Black);
    public readonly ColorPair PantsColors = new ColorPair(new SharpDX.Color(51, 51, 153, 255), SharpDX.Color.Indigo);
    public readonly ColorPair ShoeColors = new ColorPair(new SharpDX.Color(0, 0, 0, 255), new SharpDX.Color(51, 51, 51, 255));
    public readonly ColorPair ShoeSoleColors = new ColorPair(new SharpDX.Color(119, 115, 85, 255), new SharpDX.Color(75, 75, 75, 255));
    public readonly ColorPair HairColors = new ColorPair(new SharpDX.Color(102, 51, 51, 255), new SharpDX.Color(128, 128, 128, 255));
    public readonly ColorPair ArmColors = new ColorPair(new SharpDX.Color(0, 95, 0, 255), SharpDX.Color.SteelBlue);

    /// <summary>
    /// Each ramp's fixed color list is passed to its ColorRamp at construction; the ramp's Value is
    /// later set from a length in ApplyAppearance.
    /// </summary>
    public readonly ColorRamp ShirtLengthRamp = new ColorRamp(
    [
        new SharpDX.Color(27, 77, 77, 255),
        new SharpDX.Color(171, 0, 0, 255),
        new SharpDX.Color(80, 80, 80, 255),
        new SharpDX.Color(130, 130, 130, 255),
        new SharpDX.Color(61, 71, 102, 255),
        new SharpDX.Color(203, 169, 64, 255),
        new SharpDX.Color(71, 67, 56, 255),
        new SharpDX.Color(36, 37, 40, 255),
        new SharpDX.Color(255, 156, 0, 255),
        new SharpDX.Color(40, 69, 115, 255),
        new SharpDX.Color(205, 35, 219, 255),
        new SharpDX.Color(35, 219, 217, 255),
        new SharpDX.Color(51, 131, 12, 255)
    ]);

    public readonly ColorRamp ShortSleeveRamp = new ColorRamp(
    [
        new SharpDX.Color(255, 12, 178, 255),
        new SharpDX.Color(162, 203, 64, 255),
        new SharpDX.Color(126, 94, 166, 255),
        new SharpDX.Color(171, 91, 0, 255),
        new SharpDX.Color(24, 38, 88, 255),
        new SharpDX.Color(201, 94, 98, 255),
        new SharpDX.Color(138, 76, 95, 255),
        new SharpDX.Color(104, 111, 16, 255),
        new SharpDX.Color(133, 115, 96, 255),
        new SharpDX.Color(66, 156, 167, 255)
    ]);

    public readonly ColorRamp LongSleeveRamp = new ColorRamp(
    [
        new SharpDX.Color(186, 144, 74, 255),
        new SharpDX.Color(0, 171, 122, 255),
        new SharpDX.Color(105, 6, 9, 255),
        new SharpDX.Color(64, 230, 88, 255),
        new SharpDX.Color(71, 155, 59, 255),
        new SharpDX.Color(0, 94, 127, 255),
        new SharpDX.Color(85, 143, 125, 255),
        new SharpDX.Color(195, 38, 148, 255),
        new SharpDX.Color(0, 0, 255, 255),
        new SharpDX.Color(108, 81, 40, 255),
        new SharpDX.Color(107, 81, 40, 255)
    ]);

    /// <summary>
    /// All pairs are registered before any ramp is bound, so every pair a Bind call receives has
    /// already been registered with the same encoder.
    /// </summary>
    public ActorColorScheme(PaletteEncoder a)
    {
        HandsColors.Register(a);
        HeadColors.Register(a);
        HeadShadeDark.Register(a);
        HeadShadeLight.Register(a);
        HeadShadeMid.Register(a);
        ShirtColors.Register(a);
        PantsColors.Register(a);
        ShoeColors.Register(a);
        ShoeSoleColors.Register(a);
        HairColors.Register(a);
        ArmColors.Register(a);
        // Arm colors act as the second pair for short sleeves but the first pair for long sleeves,
        // so the two sleeve ramps share that pair on opposite sides.
        ShirtLengthRamp.Bind(a, ShirtColors, PantsColors);
        ShortSleeveRamp.Bind(a, ShirtColors, ArmColors);
        LongSleeveRamp.Bind(a, ArmColors, HandsColors);
    }

    /// <summary>
    /// A static initializer runs before any instance field initializer, so ShirtColors can use
    /// Black even though this declaration comes later.
    /// </summary>
    private static readonly SharpDX.Color Black = SharpDX.Color.Black;

    public void ApplyAppearance(evveTix.CharacterAnimation.ActorAppearance a)
    {
        HandsColors.Value = a.HandsColor;
        HeadColors.Value = a.HeadColor;
        // All three head shade pairs get the same darkened head color here, whatever their
        // separate defaults were.
        HeadShadeDark.Value = Darken(a.HeadColor);
        HeadShadeLight.Value = Darken(a.HeadColor);
        HeadShadeMid.Value = Darken(a.HeadColor);
        ShirtColors.Value = a.ShirtColor;
        PantsColors.Value = a.PantsColor;
        ShoeColors.Value = a.ShoesColor;
        ShoeSoleColors.Value = a.ShoeSolesColor;
        HairColors.Value = a.HairColor;
        ArmColors.Value = a.ArmsColor;
        ShirtLengthRamp.Value = a.ShirtLength;
        ShortSleeveRamp.Value = a.ShortSleeveLength;
        LongSleeveRamp.Value = a.LongSleeveLength;
        // The ramps are filled only after every pair value and every ramp value for this
        // appearance has been assigned.
        ShirtLengthRamp.Fill();
        ShortSleeveRamp.Fill();
        LongSleeveRamp.Fill();
    }

    /// <summary>
    /// Scales red, green and blue by 0.7 through a Vector3; for example head color (200, 100, 50)
    /// gives about (140, 70, 35).
    /// </summary>
    private static SharpDX.Color Darken(SharpDX.Color a)
    {
        return new SharpDX.Color(a.ToVector3() * 0.7f);
    }
}
