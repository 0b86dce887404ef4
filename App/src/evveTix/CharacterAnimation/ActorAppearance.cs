/*
 * Holds an actor's body measurements, per-part scale factors, clothing colors and clothing shape
 * values, and gives them value equality, shallow cloning and binary stream persistence. The
 * constructor sets the five part scales to 1, while every other measurement and color keeps its
 * default, which ColorsNotSet detects. CreateFromStream and SaveToStream both take their formatter
 * from MotionCaptureSerializer, and reading also wraps its binder with this class, Gender,
 * ClothingModel and Color. Equals compares every value exactly, while ColorsAreEqualTo checks only
 * colors and clothing.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using cytaRia;
using SharpDX;

namespace evveTix.CharacterAnimation
{
    public class ActorAppearance : ICloneable, IEquatable<ActorAppearance>
    {
        public Gender Gender;
        public float Height;
        public float Weight;
        public float BodyMassIndex;
        public float ChestSize;
        public float BustSize;
        public float WaistSize;
        public float HipsSize;
        public float BellySize;
        /// <summary>
        /// The five scale properties only pass values through to their private fields; each
        /// defaults to 1.0 through the constructor rather than an initializer.
        /// </summary>
        public float HeadSizeScale
        {
            get { return _headSizeScale; }
            set { _headSizeScale = value; }
        }
        public float ShouldersWidthScale
        {
            get { return _shouldersWidthScale; }
            set { _shouldersWidthScale = value; }
        }
        public float ArmsLengthScale
        {
            get { return _armsLengthScale; }
            set { _armsLengthScale = value; }
        }
        public float LegsLengthScale
        {
            get { return _legsLengthScale; }
            set { _legsLengthScale = value; }
        }
        public float FeetSizeScale
        {
            get { return _feetSizeScale; }
            set { _feetSizeScale = value; }
        }
        public Color ShirtColor;
        public Color PantsColor;
        public Color HandsColor;
        public Color HeadColor;
        public Color ShoesColor;
        public Color ShoeSolesColor;
        public Color HairColor;
        public Color ArmsColor;
        public float ShirtLength;
        /// <summary>
        /// LongSleeveLength is the only clothing length with a nonzero start value, so a new
        /// instance has ShirtLength and ShortSleeveLength at 0 but sleeves at 0.7.
        /// </summary>
        public float LongSleeveLength = 0.7f;
        public ClothingModel ClothingModel;
        public float ShortSleeveLength;

        /// <summary>
        /// True only while all eight colors equal Color.Zero, which is also the struct default, so
        /// a freshly constructed instance reports true until any color is assigned; opaque black
        /// still counts as set because its alpha is not zero.
        /// </summary>
        public bool ColorsNotSet
        {
            get
            {
                return ShirtColor == Color.Zero &&
                    PantsColor == Color.Zero &&
                    HandsColor == Color.Zero &&
                    HeadColor == Color.Zero &&
                    ShoesColor == Color.Zero &&
                    ShoeSolesColor == Color.Zero &&
                    HairColor == Color.Zero &&
                    ArmsColor == Color.Zero;
            }
        }

        private float _headSizeScale;
        private float _shouldersWidthScale;
        private float _armsLengthScale;
        private float _legsLengthScale;
        private float _feetSizeScale;

        public ActorAppearance()
        {
            HeadSizeScale = 1.0f;
            ShouldersWidthScale = 1.0f;
            ArmsLengthScale = 1.0f;
            LegsLengthScale = 1.0f;
            FeetSizeScale = 1.0f;
        }

        /// <summary>
        /// Floats and Color structs are copied by value, but any reference-typed field value is
        /// shared between the source and the copy.
        /// </summary>
        public ActorAppearance Clone()
        {
            return (ActorAppearance)MemberwiseClone(); // Shallow copy.
        }

        /// <summary>
        /// Explicit implementation so ICloneable callers get the same copy while the public Clone
        /// returns the typed result without a cast.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Reads one object from the stream's current position, the counterpart of SaveToStream.
        /// </summary>
        public static ActorAppearance CreateFromStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            var formatter = MotionCaptureSerializer.CreateFormatterWithAppearance();
            // The binder must be replaced before Deserialize runs; the existing binder is passed
            // in and wrapped rather than discarded.
            formatter.Binder = new MotionCaptureSerializer.AllowedTypesBinder(formatter.Binder,
                typeof(ActorAppearance), typeof(Gender), typeof(ClothingModel), typeof(Color));
            return (ActorAppearance)formatter.Deserialize(stream);
        }

        /// <summary>
        /// Writes at the stream's current position with no binder set, producing the data
        /// CreateFromStream reads back.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            var formatter = MotionCaptureSerializer.CreateFormatterWithAppearance();
            formatter.Serialize(stream, this);
        }

        /// <summary>
        /// Decides by the path's extension only, so the file need not exist.
        /// </summary>
        public static bool IsFileNameOfActorAppearance(string pathname)
        {
            return ModelFileTypes.SupportedFileTypes.IsMatchExtension(pathname);
        }

        /// <summary>
        /// ToColor3 drops alpha, so two colors differing only in alpha, such as (255,0,0,255) and
        /// (255,0,0,0), compare equal here though Equals treats them as different; body
        /// measurements and scales are ignored, and a null argument throws NullReferenceException.
        /// </summary>
        public bool ColorsAreEqualTo(ActorAppearance appearance)
        {
            return ShirtColor.ToColor3() == appearance.ShirtColor.ToColor3() &&
                    PantsColor.ToColor3() == appearance.PantsColor.ToColor3() &&
                    HandsColor.ToColor3() == appearance.HandsColor.ToColor3() &&
                    HeadColor.ToColor3() == appearance.HeadColor.ToColor3() &&
                    ShoesColor.ToColor3() == appearance.ShoesColor.ToColor3() &&
                    ShoeSolesColor.ToColor3() == appearance.ShoeSolesColor.ToColor3() &&
                    HairColor.ToColor3() == appearance.HairColor.ToColor3() &&
                    ArmsColor.ToColor3() == appearance.ArmsColor.ToColor3() &&
                    ShirtLength == appearance.ShirtLength &&
                    ClothingModel == appearance.ClothingModel && 
                    LongSleeveLength == appearance.LongSleeveLength &&
                    ShortSleeveLength == appearance.ShortSleeveLength;
        }

        /// <summary>
        /// The reference check comes before field comparison, so an instance whose float field is
        /// NaN equals itself but not its own clone, because NaN == NaN is false.
        /// </summary>
        public bool Equals(ActorAppearance other)
        {
            if (other == null)
                return false;

            if (other == this)
                return true;

            return Gender == other.Gender &&
                Height == other.Height &&
                Weight == other.Weight &&
                BodyMassIndex == other.BodyMassIndex &&
                ChestSize == other.ChestSize &&
                BustSize == other.BustSize &&
                WaistSize == other.WaistSize &&
                HipsSize == other.HipsSize &&
                BellySize == other.BellySize &&
                HeadSizeScale == other.HeadSizeScale &&
                ShouldersWidthScale == other.ShouldersWidthScale &&
                ArmsLengthScale == other.ArmsLengthScale &&
                LegsLengthScale == other.LegsLengthScale &&
                FeetSizeScale == other.FeetSizeScale &&
                ShirtColor == other.ShirtColor &&
                PantsColor == other.PantsColor &&
                HandsColor == other.HandsColor &&
                HeadColor == other.HeadColor &&
                ShoesColor == other.ShoesColor &&
                ShoeSolesColor == other.ShoeSolesColor &&
                HairColor == other.HairColor &&
                ArmsColor == other.ArmsColor &&
                ShirtLength == other.ShirtLength &&
                ClothingModel == other.ClothingModel &&
                LongSleeveLength == other.LongSleeveLength &&
                ShortSleeveLength == other.ShortSleeveLength;
        }

        /// <summary>
        /// A non-ActorAppearance or null object becomes null through the as cast, which the typed
        /// Equals turns into false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ActorAppearance);
        }

        /// <summary>
        /// Hashes the same fields Equals compares, so equal instances hash alike; XOR is
        /// order-free, so two instances that only swap ChestSize and BustSize values hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return Gender.GetHashCode() ^
                Height.GetHashCode() ^
                Weight.GetHashCode() ^
                BodyMassIndex.GetHashCode() ^
                ChestSize.GetHashCode() ^
                BustSize.GetHashCode() ^ 
                WaistSize.GetHashCode() ^ 
                HipsSize.GetHashCode() ^ 
                BellySize.GetHashCode() ^
                HeadSizeScale.GetHashCode() ^
                ShouldersWidthScale.GetHashCode() ^
                ArmsLengthScale.GetHashCode() ^
                LegsLengthScale.GetHashCode() ^
                FeetSizeScale.GetHashCode() ^
                ShirtColor.GetHashCode() ^
                PantsColor.GetHashCode() ^
                HandsColor.GetHashCode() ^
                HeadColor.GetHashCode() ^
                ShoesColor.GetHashCode() ^
                ShoeSolesColor.GetHashCode() ^
                HairColor.GetHashCode() ^
                ArmsColor.GetHashCode() ^
                ShirtLength.GetHashCode() ^ 
                ClothingModel.GetHashCode() ^
                LongSleeveLength.GetHashCode() ^
                ShortSleeveLength.GetHashCode();
        }
    }
}
