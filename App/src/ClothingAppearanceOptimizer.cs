/*
 * Tunes a character's clothing, skin and hair colors, and optionally per-camera values, as a flat
 * vector of doubles for the base pose optimizer. ApplyOptions has to run first: it snapshots the
 * selected appearance and records the camera count, and GetFeatureCount and EvaluateCost depend on
 * both. For each candidate vector, FillSample rebuilds an appearance from that snapshot, using
 * three entries per optimized color in a fixed order. Camera entries sit at the end of the vector
 * and are read here only by EvaluateCost, which penalizes them when they leave [0, 1]. The three
 * factory methods choose the variable set, and the variable set also decides the iteration budget.
 */
using System;
using evveTix.CharacterAnimation;
using evveTix.Optics;

/// <summary>
/// Character with different cloth
/// </summary>
public sealed partial class ClothingAppearanceOptimizer : PoseOptimizerBase
{
    /// <summary>
    /// Decides which color slots get their own variables: TShirtOverLongSleeveShirt adds an arms
    /// color, and TShirt copies the arms color from the hands in FillSample.
    /// </summary>
    private ClothingModel _clothingModel;
    /// <summary>
    /// When true, the hands take the head color instead of having three variables of their own.
    /// </summary>
    private bool _singleHandColor;
    private ActorAppearance _baseActorAppearance;
    private Light _baseCameraLight;
    /// <summary>
    /// Stays zero until ApplyOptions runs, so any feature count that includes cameras is too short
    /// before then.
    /// </summary>
    private int _camerasCount;
    private AppearanceVariant _variableSet;

    private ClothingAppearanceOptimizer(ClothingModel clothingModel, bool singleHandColor, bool isInverseKinematicsUsed, AppearanceVariant variableSet)
    {
        _clothingModel = clothingModel;
        _singleHandColor = singleHandColor;
        // The third constructor argument becomes the flag that ApplyOptions passes to the cost
        // function options.
        OptimizeFilmParameters(isInverseKinematicsUsed);
        _variableSet = variableSet;
    }

    /// <summary>
    /// Default resolution.
    /// </summary>
    public static int DefaultResolution = 128;

    /// <summary>
    /// Color change per unit of an optimized variable.
    /// </summary>
    private static float _maxColorDiff = 0.05f;

    #region Problem size

    public override int GetFeatureCount()
    {
        // Counts the optimized colors: shirt, pants, shoes, head and hair always, plus arms for
        // TShirtOverLongSleeveShirt and hands when hand colors are separate. For example,
        // TShirtOverLongSleeveShirt with separate hands gives 7 colors, which is 21 color
        // variables, and with 2 cameras All returns 23.
        int result = 5 +
            ((_clothingModel == ClothingModel.TShirtOverLongSleeveShirt) ? 1 : 0) + 
            (!_singleHandColor ? 1 : 0);
        switch (_variableSet)
        {
            case AppearanceVariant.All:
                // Camera variables follow the color block, and EvaluateCost relies on this when it
                // indexes them from the end.
                return 3 * result + _camerasCount;
            case AppearanceVariant.ColorOnly:
                return 3 * result;
            case AppearanceVariant.CamerasOnly:
            // Any unlisted variant is sized like CamerasOnly.
            default:
                return _camerasCount;
        }
    }

    #endregion Problem size

    #region Problem definition

    public override int GetOutputCount()
    {
        return DefaultResolution;
    }

    public override int GetMaxIterations()
    {
        // The budget grows with the kinds of variables: colors and cameras together get 350
        // iterations, colors alone 250 and cameras alone 150.
        switch (_variableSet)
        {
            case AppearanceVariant.All:
                return 350;
            case AppearanceVariant.ColorOnly:
                return 250;
            default:
                return 150;
        }
    }

    private bool _optimizeFilmParameters;

    private bool OptimizeFilmParameters()
    {
        return _optimizeFilmParameters;
    }

    private void OptimizeFilmParameters(bool value)
    {
        _optimizeFilmParameters = value;
    }

    public static ClothingAppearanceOptimizer CreateDefault(ClothingModel clothingModel, bool singleHandColor, bool optimizeFilmParameters)
    {
        return new ClothingAppearanceOptimizer(clothingModel, singleHandColor, optimizeFilmParameters, AppearanceVariant.All);
    }

    public static ClothingAppearanceOptimizer CreateAlternate(ClothingModel clothingModel, bool singleHandColor, bool optimizeFilmParameters)
    {
        return new ClothingAppearanceOptimizer(clothingModel, singleHandColor, optimizeFilmParameters, AppearanceVariant.ColorOnly);
    }

    public static ClothingAppearanceOptimizer CreateLongSleeveShirt()
    {
        // Optimizes only the camera variables, with the hands tied to the head color and the film
        // flag turned on.
        return new ClothingAppearanceOptimizer(ClothingModel.LongSleeveShirt, true, true, AppearanceVariant.CamerasOnly);
    }

    /// <summary>
    /// Do preparations to optimization:
    /// applies the tracking options and stores the base appearance, light and camera count
    /// </summary>
    /// <param name="context">Character viewport</param>
    protected override void ApplyOptions(CharacterViewport context)
    {
        context.CostFunctionOptions.SetActive(OptimizeFilmParameters());
        options.UseColor = true;
        setup.ApplyTrackingOptions(options);
        // Cloned so that every FillSample call starts from the same base colors instead of adding
        // up the offsets of earlier candidates.
        _baseActorAppearance = setup.GetSelectedAppearance().Clone();
        _baseCameraLight = context.Light.Clone();
        // Must be set before GetFeatureCount is used to size or index the vector.
        _camerasCount = context.Cameras.Count;
    }

    /// <summary>
    /// Fills the sample with the base appearance changed by the given variables and the current key pose
    /// </summary>
    /// <param name="population">Array of variables values to update state with</param>
    /// <param name="materialModel">Sample to fill</param>
    public override void FillSample(double[] population, PoseStore materialModel)
    {
        materialModel.Appearance = _baseActorAppearance.Clone();
        materialModel.KeyPose1 = setup.GetSelectedPose().Clone();
        int i = 0;

        // CamerasOnly skips this block, so the sample keeps the base appearance and the selected
        // pose.
        if (_variableSet == AppearanceVariant.ColorOnly || _variableSet == AppearanceVariant.All)
        { 
            // shirt
            ActorAppearance appearance = materialModel.Appearance;
            // Reads population[0..2], and each later call takes the next three entries, so this
            // order must match the count in GetFeatureCount.
            VariableToColor(ref appearance.ShirtColor, population, ref i);

            if (_clothingModel == ClothingModel.TShirtOverLongSleeveShirt)
            {
                VariableToColor(ref appearance.ArmsColor, population, ref i);
            }
            else
            {
                // When there is no arms variable, the arms follow the shirt only if the base
                // appearance's clothing model is the enum default.
                if (appearance.ClothingModel == default(ClothingModel))
                {
                    appearance.ArmsColor = appearance.ShirtColor;
                }
            }

            // pants
            VariableToColor(ref appearance.PantsColor, population, ref i);
            // shoes
            VariableToColor(ref appearance.ShoesColor, population, ref i);
            // Soles are not optimized separately and always take the shoe color.
            appearance.ShoeSolesColor = appearance.ShoesColor;
            // head
            VariableToColor(ref appearance.HeadColor, population, ref i);

            // hands
            if (_singleHandColor)
            {
                appearance.HandsColor = appearance.HeadColor;
            }
            else
            {
                VariableToColor(ref appearance.HandsColor, population, ref i);
            }

            if (_clothingModel == ClothingModel.TShirt)
            {
                // Runs after the hand color is settled, so with a single hand color a TShirt's
                // arms end up matching the head.
                appearance.ArmsColor = appearance.HandsColor;
            }
            
            // hair
            VariableToColor(ref appearance.HairColor, population, ref i);
        }
    }

    private void VariableToColor(ref SharpDX.Color color, double[] population, ref int i)
    {
        SharpDX.Vector3 color3D = color.ToVector3();
        // Each variable moves one channel by _maxColorDiff per unit on the 0 to 1 scale of
        // ToVector3. For example, a red of 0.5 with a variable of 2 becomes 0.6.
        color3D.X += _maxColorDiff * (float)population[i++];
        color3D.Y += _maxColorDiff * (float)population[i++];
        color3D.Z += _maxColorDiff * (float)population[i++];
        color = new SharpDX.Color(color3D);
    }

    /// <summary>
    /// Evaluates the cost of given state: penalizes camera variables outside of the [0, 1] range.
    /// </summary>
    /// <param name="population">Numerical vector of the state.</param>
    protected override double EvaluateCost(double[] population)
    {
        double value = 0;
        // The colour-only set holds no camera variables to penalise.
        if (_variableSet == AppearanceVariant.ColorOnly)
            return value;
        // The camera entries are the last _camerasCount entries of the vector.
        for (int i = 0; i < _camerasCount; i++)
        {
            double cameraOffset = population[GetFeatureCount() - _camerasCount + i];
            // A value above 1 adds itself and a value below 0 adds one plus its magnitude. For
            // example, 1.2 gives 1.2 and -0.3 gives 1.3, which the final scaling turns into 120
            // and 130, while values in [0, 1] cost nothing.
            if (cameraOffset > 1)
                value += cameraOffset;
            if (cameraOffset < 0)
                value += 1 + Math.Abs(cameraOffset);
        }
        return value * 100;
    }
    #endregion Problem definition
}
