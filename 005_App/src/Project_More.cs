using evveTix.MotionCapture;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Marks a method or property with extra names; several instances may be stacked on one member, and
/// derived members do not see them.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal sealed class AliasAttribute : Attribute
{
    private readonly string[] aliases;

    public AliasAttribute(string alias)
    {
        this.aliases = new[] { alias };
    }

    /// <summary>
    /// The array passed in is kept as given, not copied, so later changes by the caller show
    /// through GetAliases.
    /// </summary>
    public AliasAttribute(params string[] aliases)
    {
        this.aliases = aliases;
    }

    public string[] GetAliases()
    {
        return this.aliases;
    }
}

internal sealed partial class ActorActionHandler : CommandHandlerBase
{
    public ActorActionHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    /// <summary>
    /// JSON shape for the load and save commands; a missing actorIndex stays null rather than zero.
    /// </summary>
    private class LoadSaveActorArgs
    {
        [JsonProperty("actorIndex")]
        public int? ActorIndex { get; set; }
        [JsonProperty("filePath")]
        public string FilePath { get; set; }
    }

    private class ActorPropsArgs
    {
        [JsonProperty("actorIndex")]
        public int? ActorIndex { get; set; }
        [JsonProperty("filePath")]
        public string FilePath { get; set; }
    }

    private class DetectActorColorsArgs
    {
        [JsonProperty("handsColorSameAsFace")]
        public bool HandsColorSameAsFace { get; set; }
    }

    /// <summary>
    /// Only action projects answer these commands; any other project kind gets an error before the
    /// command name is even read.
    /// </summary>
    public override ApiResponse Process(CommandRequest request)
    {
        if (this.GetContext().Project.GetSubKind() != ProjectSubKind.Action)
            return ApiResponse.CreateError(Messages.GetString4());

        // Names are tried in order and the first match wins; anything unmatched falls through to
        // the base handler.
        string command = request.__nb712796893078924d836826d();
        if (command == ResourceStrings4.GetString(-194598388))
            return this.RunOnDispatcher(() => this.LoadProperties(request));
        if (command == ResourceStrings4.GetString(-194598371))
            return this.RunOnDispatcher(() => this.SaveProperties(request));
        if (command == ResourceStrings4.GetString(-194598354))
            return this.RunOnDispatcher(() => this.OperationThree(request));
        if (command == ResourceStrings4.GetString(-194598328))
            return this.RunOnDispatcher(() => this.OperationFour(request));
        if (command == ResourceStrings4.GetString(-194598306))
            return this.RunOnDispatcher(() => this.GetActorDescription());

        return base.Process(request);
    }

    private ApiResponse LoadProperties(CommandRequest request)
    {
        return this.ProcessPropertiesFile(request, (props, path) => props.Load(path));
    }

    private ApiResponse SaveProperties(CommandRequest request)
    {
        return this.ProcessPropertiesFile(request, (props, path) => props.Save(path));
    }

    /// <summary>
    /// A null value means the field was left out, so nothing is checked or set; otherwise the range
    /// check runs before the setter.
    /// </summary>
    private void ValidateNullable(float? value, string name, Action<float> setValue)
    {
        if (value == null)
            return;

        this.ValidateRange(value.Value, name);
        setValue(value.Value);
    }

    /// <summary>
    /// Accepts the closed range -1 to 1, so both -1 and 1 pass; outside it the name is handed to
    /// ExceptionMapper.Report.
    /// </summary>
    private void ValidateRange(float value, string name)
    {
        if (value < -1 || value > 1)
            ExceptionMapper.Report(name, null, false);
    }

    /// <summary>
    /// Builds the reply from two sources: clothing and scale fields come from ActorProperties, body
    /// lengths are measured on the current Character3D.
    /// </summary>
    private ApiResponse GetActorDescription()
    {
        ActorProperties properties = this.GetContext().ActorProperties;
        var jsonActor = new ActorModels.ActorDescription
        {
            Gender = EnumTextConverter.FormatGender(properties.Gender),
            Height = properties.Height,
            ClothingModel = EnumTextConverter.FormatClothingModel(properties.ClothingModel, ResourceStrings4.GetString(-194598287)),
            ShirtLength = properties.ShirtLength,
            LongSleeveLength = properties.LongSleeveLength,
            ShortSleeveLength = properties.ShortSleeveLength,
            Dimensions = new ActorModels.ActorDimensions
            {
                HeadHeight = ActorScaleObjective.GetHeadHeight(this.GetContext().Character3D),
                ShouldersWidth = ActorScaleObjective.GetShoulderSpan(this.GetContext().Character3D),
                ArmLength = ActorScaleObjective.GetForearmLength(this.GetContext().Character3D),
                ForearmLength = ActorScaleObjective.GetHandReach(this.GetContext().Character3D),
                LegLength = ActorScaleObjective.GetShinLength(this.GetContext().Character3D),
                LowerlegLength = ActorScaleObjective.GetAnkleHeight(this.GetContext().Character3D),
                FootLength = ActorScaleObjective.GetToeLength(this.GetContext().Character3D),
                BodyMassIndex = properties.BodyMassIndex,
                ChestScale = properties.ChestSize,
                BustScale = properties.BustSize,
                WaistScale = properties.WaistSize,
                HipsScale = properties.HipsSize,
                BellyScale = properties.BellySize,
            },
        };

        return ApiResponse.CreateSuccess(jsonActor);
    }

    private void SetActorShirtLength(float value)
    {
        this.GetContext().ActorProperties.ShirtLength = value;
    }

    private void SetActorLongSleeveLength(float value)
    {
        this.GetContext().ActorProperties.LongSleeveLength = value;
    }

    private void SetActorShortSleeveLength(float value)
    {
        this.GetContext().ActorProperties.ShortSleeveLength = value;
    }

    private void SetActorBmi(float value)
    {
        this.GetContext().ActorProperties.BodyMassIndex = value;
    }

    private void SetActorChestScale(float value)
    {
        this.GetContext().ActorProperties.ChestSize = value;
    }

    private void SetActorBustScale(float value)
    {
        this.GetContext().ActorProperties.BustSize = value;
    }

    private void SetActorWaistScale(float value)
    {
        this.GetContext().ActorProperties.WaistSize = value;
    }

    private void SetActorHipsScale(float value)
    {
        this.GetContext().ActorProperties.HipsSize = value;
    }

    private void SetActorBellyScale(float value)
    {
        this.GetContext().ActorProperties.BellySize = value;
    }
}
