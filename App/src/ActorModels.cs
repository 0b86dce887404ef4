/*
 * Plain data holders that Newtonsoft.Json maps to and from JSON describing an actor. An
 * ActorDescription carries a few top-level values and a nested ActorDimensions object with the
 * body measurements and scales. The JsonProperty attributes fix each JSON key, so the wire format
 * does not follow the C# property names. Every property is a bare get/set over a private field,
 * with no validation, defaults or derived values.
 */
using Newtonsoft.Json;

/// <summary>
/// Declares no members besides the two nested classes.
/// </summary>
internal sealed class ActorModels
{
    /// <summary>
    /// Top-level JSON object. Its "dimensions" key is read into a separate ActorDimensions instance
    /// rather than flattened into this class.
    /// </summary>
    internal class ActorDescription
    {
        /// <summary>
        /// Any string or null is accepted. No set of allowed values is checked here.
        /// </summary>
        private string gender;
        /// <summary>
        /// Nullable so a missing or null JSON value stays null instead of becoming 0. A reader can
        /// then tell "not given" apart from a real zero. The setter stores negative or zero values
        /// as they come.
        /// </summary>
        private float? height;
        private string clothingModel;
        private float? shirtLength;
        private float? longSleeveLength;
        private float? shortSleeveLength;
        /// <summary>
        /// Null when the JSON has no "dimensions" key or gives it as null. Code reading its members
        /// must check for null first.
        /// </summary>
        private ActorDimensions dimensions;

        /// <summary>
        /// The string here, not the property name, is the JSON key. Renaming the property keeps
        /// existing JSON working, but editing the string changes the key that is written and looked
        /// up.
        /// </summary>
        [JsonProperty("gender")]
        public string Gender
        {
            get
            {
                return this.gender;
            }
            set
            {
                this.gender = value;
            }
        }

        [JsonProperty("height")]
        public float? Height
        {
            get
            {
                return this.height;
            }
            set
            {
                this.height = value;
            }
        }

        [JsonProperty("clothingModel")]
        public string ClothingModel
        {
            get
            {
                return this.clothingModel;
            }
            set
            {
                this.clothingModel = value;
            }
        }

        [JsonProperty("shirtLength")]
        public float? ShirtLength
        {
            get
            {
                return this.shirtLength;
            }
            set
            {
                this.shirtLength = value;
            }
        }

        [JsonProperty("longSleeveLength")]
        public float? LongSleeveLength
        {
            get
            {
                return this.longSleeveLength;
            }
            set
            {
                this.longSleeveLength = value;
            }
        }

        [JsonProperty("shortSleeveLength")]
        public float? ShortSleeveLength
        {
            get
            {
                return this.shortSleeveLength;
            }
            set
            {
                this.shortSleeveLength = value;
            }
        }

        /// <summary>
        /// A JSON object under this key is deserialized into a new ActorDimensions. Its absent keys
        /// leave the matching properties null.
        /// </summary>
        [JsonProperty("dimensions")]
        public ActorDimensions Dimensions
        {
            get
            {
                return this.dimensions;
            }
            set
            {
                this.dimensions = value;
            }
        }
    }

    /// <summary>
    /// Each of the thirteen values is independent and optional. None is computed from or checked
    /// against another, so any combination of present and null values is possible.
    /// </summary>
    internal class ActorDimensions
    {
        private float? headHeight;
        private float? shouldersWidth;
        private float? armLength;
        private float? forearmLength;
        private float? legLength;
        private float? lowerlegLength;
        private float? footLength;
        /// <summary>
        /// Stored as supplied. It is not derived from Height or any other value, so nothing keeps
        /// the two consistent.
        /// </summary>
        private float? bodyMassIndex;
        /// <summary>
        /// The five scale fields are plain stored numbers. No range or clamping is applied to them.
        /// </summary>
        private float? chestScale;
        private float? bustScale;
        private float? waistScale;
        private float? hipsScale;
        private float? bellyScale;

        [JsonProperty("headHeight")]
        public float? HeadHeight
        {
            get
            {
                return this.headHeight;
            }
            set
            {
                this.headHeight = value;
            }
        }

        [JsonProperty("shouldersWidth")]
        public float? ShouldersWidth
        {
            get
            {
                return this.shouldersWidth;
            }
            set
            {
                this.shouldersWidth = value;
            }
        }

        [JsonProperty("armLength")]
        public float? ArmLength
        {
            get
            {
                return this.armLength;
            }
            set
            {
                this.armLength = value;
            }
        }

        [JsonProperty("forearmLength")]
        public float? ForearmLength
        {
            get
            {
                return this.forearmLength;
            }
            set
            {
                this.forearmLength = value;
            }
        }

        [JsonProperty("legLength")]
        public float? LegLength
        {
            get
            {
                return this.legLength;
            }
            set
            {
                this.legLength = value;
            }
        }

        /// <summary>
        /// The key keeps a lowercase "l" in "leg", unlike the camel-case property name. Serialized
        /// output therefore uses "lowerlegLength".
        /// </summary>
        [JsonProperty("lowerlegLength")]
        public float? LowerlegLength
        {
            get
            {
                return this.lowerlegLength;
            }
            set
            {
                this.lowerlegLength = value;
            }
        }

        [JsonProperty("footLength")]
        public float? FootLength
        {
            get
            {
                return this.footLength;
            }
            set
            {
                this.footLength = value;
            }
        }

        [JsonProperty("bodyMassIndex")]
        public float? BodyMassIndex
        {
            get
            {
                return this.bodyMassIndex;
            }
            set
            {
                this.bodyMassIndex = value;
            }
        }

        [JsonProperty("chestScale")]
        public float? ChestScale
        {
            get
            {
                return this.chestScale;
            }
            set
            {
                this.chestScale = value;
            }
        }

        [JsonProperty("bustScale")]
        public float? BustScale
        {
            get
            {
                return this.bustScale;
            }
            set
            {
                this.bustScale = value;
            }
        }

        [JsonProperty("waistScale")]
        public float? WaistScale
        {
            get
            {
                return this.waistScale;
            }
            set
            {
                this.waistScale = value;
            }
        }

        [JsonProperty("hipsScale")]
        public float? HipsScale
        {
            get
            {
                return this.hipsScale;
            }
            set
            {
                this.hipsScale = value;
            }
        }

        /// <summary>
        /// A null value here is written as JSON null unless the serializer settings ignore nulls.
        /// </summary>
        [JsonProperty("bellyScale")]
        public float? BellyScale
        {
            get
            {
                return this.bellyScale;
            }
            set
            {
                this.bellyScale = value;
            }
        }
    }
}
