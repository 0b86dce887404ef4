/*
 * Handles actor commands for action projects. Process returns an error for any request when the
 * project's sub-kind is not Action. Otherwise it matches the command name against resource
 * strings, runs the matching operation through RunOnDispatcher, and passes names it does not match
 * to the base handler. Arguments are deserialised from the request's JSON into small private
 * argument classes or ActorModels types. Edits go to the context's ActorProperties: each float
 * field is range-checked by ValidateNullable and ValidateRange before its setter runs, and body
 * lengths go to the context's ApplyBodyMeasurements. GetActorDescription builds the reverse view
 * from stored properties and lengths measured on the 3D character; AliasAttribute, also here,
 * stores alias strings for methods and properties.
 */
using evveTix.MotionCapture;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal sealed class AliasAttribute : Attribute
{
    /// <summary>
    /// Holds the strings given to either constructor; GetAliases hands back this array itself.
    /// </summary>
    private readonly string[] aliases;

    public AliasAttribute(string alias)
    {
        this.aliases = new[] { alias };
    }

    /// <summary>
    /// When a caller passes an existing array, that same array is stored; a call with no arguments
    /// stores an empty array.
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
    /// Argument shape for the load and save commands; a missing actorIndex deserialises to null.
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

    /// <summary>
    /// Argument shape for colour detection; an omitted handsColorSameAsFace keeps the default
    /// false.
    /// </summary>
    private class DetectActorColorsArgs
    {
        [JsonProperty("handsColorSameAsFace")]
        public bool HandsColorSameAsFace { get; set; }
    }

    public override ApiResponse Process(CommandRequest request)
    {
        // This check runs before any command is matched, so outside action projects every command
        // here fails with an error response, the read-only description included.
        if (this.GetContext().Project.GetSubKind() != ProjectSubKind.Action)
            return ApiResponse.CreateError(Messages.GetString4());

        string command = request.GetCommandName();
        // Each branch wraps its operation in RunOnDispatcher, so actor and scene objects are
        // reached through the dispatcher given to the constructor.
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

        // Names that match none of the five strings fall through to CommandHandlerBase.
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
    /// Runs the load or save on the properties of the actor at actorIndex, or of the selected actor
    /// when it is left out.
    /// </summary>
    private ApiResponse ProcessPropertiesFile(CommandRequest request, Action<ActorProperties, string> action)
    {
        LoadSaveActorArgs args = ExceptionMapper.ToObjectOrThrow<LoadSaveActorArgs>(((CommandMessage)request).Arguments, true, null);
        // FilePath is passed on unchanged, so an omitted filePath reaches Load or Save as null.
        action(this.GetContext().Scene.CharacterArrayVisualizer[args.ActorIndex ?? this.GetContext().SelectedCharacterIndex].ActorProperties, args.FilePath);
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Detects the selected actor's colours from the video as the main window starts it; the
    /// colours are sent to clients when the pass finishes.
    /// </summary>
    private ApiResponse OperationThree(CommandRequest request)
    {
        DetectActorColorsArgs args = ExceptionMapper.ToObjectOrThrow<DetectActorColorsArgs>(((CommandMessage)request).Arguments, true, null);
        // The flag is stored before StartFullTracking is called, and Ok is returned without
        // waiting for the pass to finish.
        this.GetContext().ActorProperties.HandsColorSameAsFace = args.HandsColorSameAsFace;
        this.GetContext().StartFullTracking();
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Sets the fields given of the selected actor's description; height and body lengths are
    /// fitted by the session.
    /// </summary>
    private ApiResponse OperationFour(CommandRequest request)
    {
        ActorModels.ActorDescription args = ExceptionMapper.ToObjectOrThrow<ActorModels.ActorDescription>(((CommandMessage)request).Arguments, true, null);
        // When no dimensions object is sent, a fresh ActorDimensions is used, so the reads from
        // dims below need no null check.
        ActorModels.ActorDimensions dims = args.Dimensions ?? new ActorModels.ActorDimensions();
        // Gender and clothing model change only when sent; the property path from GetPropertyPath
        // is handed to the parser along with the text.
        if (args.Gender != null)
            this.GetContext().ActorProperties.Gender = EnumTextConverter.ParseGender(args.Gender, ExceptionMapper.GetPropertyPath(args, x => x.Gender));
        if (args.ClothingModel != null)
            this.GetContext().ActorProperties.ClothingModel = EnumTextConverter.ParseClothingModel(args.ClothingModel, ExceptionMapper.GetPropertyPath(args, x => x.ClothingModel));
        // The floats are applied one after another in this order with nothing rolled back. If a
        // later field is rejected, earlier values stay set: for example, shirtLength 0.5 with
        // chestScale 2 keeps the new shirt length when the chest scale fails the range check.
        this.ValidateNullable(args.ShirtLength, ExceptionMapper.GetPropertyPath(args, x => x.ShirtLength), this.SetActorShirtLength);
        this.ValidateNullable(args.LongSleeveLength, ExceptionMapper.GetPropertyPath(args, x => x.LongSleeveLength), this.SetActorLongSleeveLength);
        this.ValidateNullable(args.ShortSleeveLength, ExceptionMapper.GetPropertyPath(args, x => x.ShortSleeveLength), this.SetActorShortSleeveLength);
        this.ValidateNullable(dims.BodyMassIndex, ExceptionMapper.GetPropertyPath(args, x => x.Dimensions.BodyMassIndex), this.SetActorBmi);
        this.ValidateNullable(dims.ChestScale, ExceptionMapper.GetPropertyPath(args, x => x.Dimensions.ChestScale), this.SetActorChestScale);
        this.ValidateNullable(dims.BustScale, ExceptionMapper.GetPropertyPath(args, x => x.Dimensions.BustScale), this.SetActorBustScale);
        this.ValidateNullable(dims.WaistScale, ExceptionMapper.GetPropertyPath(args, x => x.Dimensions.WaistScale), this.SetActorWaistScale);
        this.ValidateNullable(dims.HipsScale, ExceptionMapper.GetPropertyPath(args, x => x.Dimensions.HipsScale), this.SetActorHipsScale);
        this.ValidateNullable(dims.BellyScale, ExceptionMapper.GetPropertyPath(args, x => x.Dimensions.BellyScale), this.SetActorBellyScale);
        // Height and the seven lengths skip the -1 to 1 check and are passed as they are, null
        // entries included.
        this.GetContext().ApplyBodyMeasurements(args.Height, dims.HeadHeight, dims.ShouldersWidth, dims.ArmLength, dims.ForearmLength, dims.LegLength, dims.LowerlegLength, dims.FootLength);
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// A null value means the field was not sent and leaves the property as it is. Otherwise the
    /// value is range-checked and then handed to the setter: 0.4 is set, while 1.5 goes to
    /// ThrowWrapped first.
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
    /// ExceptionMapper.ThrowWrapped.
    /// </summary>
    private void ValidateRange(float value, string name)
    {
        // NaN fails both comparisons, so this check does not catch it.
        if (value < -1 || value > 1)
            ExceptionMapper.ThrowWrapped(name, null, false);
    }

    private ApiResponse GetActorDescription()
    {
        // Read-only: nothing is changed, and the built description is wrapped by
        // ApiResponse.CreateSuccess.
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

    /// <summary>
    /// These setters each write one field of the context's ActorProperties and are passed to
    /// ValidateNullable as its Action&lt;float&gt;.
    /// </summary>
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
