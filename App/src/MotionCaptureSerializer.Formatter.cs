using evveTix.CharacterAnimation;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

internal static partial class MotionCaptureSerializer
{
  private static BinaryFormatter binaryFormatter;

  private static readonly object binaryFormatterLock = new object();

  public static void WithFormatter(Action<BinaryFormatter> action)
  {
    if (action == null)
      return;
    lock (MotionCaptureSerializer.binaryFormatterLock)
    {
      if (MotionCaptureSerializer.binaryFormatter == null)
        MotionCaptureSerializer.binaryFormatter = MotionCaptureSerializer.CreateFormatter();
      action(MotionCaptureSerializer.binaryFormatter);
    }
  }

  private static BinaryFormatter CreateFormatter()
  {
    MotionCaptureSerializer.TypeNameBinder binder = new MotionCaptureSerializer.TypeNameBinder();
    binder.GetTypeRenames().Add(ResourceStrings4.GetString(-194615029), ResourceStrings4.GetString(-194615016));
    binder.GetTypeRenames().Add(ResourceStrings4.GetString(-194614995), ResourceStrings4.GetString(-194614898));
    binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194614884), typeof (Vector2).FullName);
    binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194614862), typeof (Vector3).FullName);
    binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194614808), typeof (Quaternion).FullName);
    binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194615295), typeof (Matrix).FullName);
    binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194615258), typeof (Color).FullName);
    SurrogateSelector selector = new SurrogateSelector();
    StreamingContext context = new StreamingContext(StreamingContextStates.All);
    selector.AddSurrogate(typeof (Vector2), context, new MotionCaptureSerializer.Vector2Surrogate());
    selector.AddSurrogate(typeof (Vector3), context, new MotionCaptureSerializer.Vector3Surrogate());
    selector.AddSurrogate(typeof (Quaternion), context, new MotionCaptureSerializer.QuaternionSurrogate());
    selector.AddSurrogate(typeof (Matrix), context, new MotionCaptureSerializer.MatrixSurrogate());
    selector.AddSurrogate(typeof (Color), context, new MotionCaptureSerializer.ColorSurrogate());
    selector.AddSurrogate(typeof (Int4), context, new MotionCaptureSerializer.Int4Surrogate());
    selector.AddSurrogate(typeof (Half), context, new MotionCaptureSerializer.HalfSurrogate());
    selector.AddSurrogate(typeof (Half4), context, new MotionCaptureSerializer.Half4Surrogate());
    return new BinaryFormatter()
    {
      Binder = binder,
      SurrogateSelector = selector
    };
  }

  public static BinaryFormatter CreateFormatterWithAppearance()
  {
    SurrogateSelector selector = new SurrogateSelector();
    StreamingContext context = new StreamingContext(StreamingContextStates.All);
    selector.AddSurrogate(typeof (ActorAppearance), context, new MotionCaptureSerializer.ActorAppearanceSurrogate());
    BinaryFormatter formatter = MotionCaptureSerializer.CreateFormatter();
    if (formatter.SurrogateSelector != null)
      selector.ChainSelector(formatter.SurrogateSelector);
    formatter.SurrogateSelector = selector;
    if (formatter.Binder == null)
      formatter.Binder = new MotionCaptureSerializer.TypeNameBinder();
    MotionCaptureSerializer.TypeNameBinder binder = formatter.Binder as MotionCaptureSerializer.TypeNameBinder;
    if (binder != null)
    {
      binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194615213), typeof (ActorAppearance).FullName);
      binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194615165), typeof (Gender).FullName);
      binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194615110), typeof (ClothingModel).FullName);
    }
    return formatter;
  }

  private sealed class ActorAppearanceSurrogate : ISerializationSurrogate
  {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      ActorAppearance appearance = (ActorAppearance) obj;
      info.AddValue(ResourceStrings4.GetString(-194638409), appearance.Gender);
      info.AddValue(ResourceStrings4.GetString(-194548542), appearance.Height);
      info.AddValue(ResourceStrings4.GetString(-194526725), appearance.Weight);
      info.AddValue(ResourceStrings4.GetString(-194638798), appearance.BodyMassIndex);
      info.AddValue(ResourceStrings4.GetString(-194638762), appearance.ChestSize);
      info.AddValue(ResourceStrings4.GetString(-194638746), appearance.BustSize);
      info.AddValue(ResourceStrings4.GetString(-194638731), appearance.WaistSize);
      info.AddValue(ResourceStrings4.GetString(-194638715), appearance.HipsSize);
      info.AddValue(ResourceStrings4.GetString(-194638778), appearance.BellySize);
      info.AddValue(ResourceStrings4.GetString(-194638396), appearance.HeadSizeScale);
      info.AddValue(ResourceStrings4.GetString(-194638360), appearance.ShouldersWidthScale);
      info.AddValue(ResourceStrings4.GetString(-194638350), appearance.ArmsLengthScale);
      info.AddValue(ResourceStrings4.GetString(-194638824), appearance.LegsLengthScale);
      info.AddValue(ResourceStrings4.GetString(-194638802), appearance.FeetSizeScale);
      info.AddValue(ResourceStrings4.GetString(-194638076), appearance.ShirtColor);
      info.AddValue(ResourceStrings4.GetString(-194638059), appearance.PantsColor);
      info.AddValue(ResourceStrings4.GetString(-194638042), appearance.HandsColor);
      info.AddValue(ResourceStrings4.GetString(-194638025), appearance.HeadColor);
      info.AddValue(ResourceStrings4.GetString(-194638009), appearance.ShoesColor);
      info.AddValue(ResourceStrings4.GetString(-194637976), appearance.ShoeSolesColor);
      info.AddValue(ResourceStrings4.GetString(-194637955), appearance.HairColor);
      info.AddValue(ResourceStrings4.GetString(-194637939), appearance.ArmsColor);
      info.AddValue(ResourceStrings4.GetString(-194638700), appearance.ShirtLength);
      info.AddValue(ResourceStrings4.GetString(-194638635), appearance.ClothingModel);
      info.AddValue(ResourceStrings4.GetString(-194638682), appearance.LongSleeveLength);
      info.AddValue(ResourceStrings4.GetString(-194638643), appearance.ShortSleeveLength);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      ActorAppearance appearance = new ActorAppearance();
      appearance.Gender = (Gender) info.GetValue(ResourceStrings4.GetString(-194638409), typeof (Gender));
      appearance.Height = info.GetSingle(ResourceStrings4.GetString(-194548542));
      appearance.Weight = info.GetSingle(ResourceStrings4.GetString(-194526725));
      appearance.BodyMassIndex = info.GetSingle(ResourceStrings4.GetString(-194638798));
      appearance.ChestSize = info.GetSingle(ResourceStrings4.GetString(-194638762));
      appearance.BustSize = info.GetSingle(ResourceStrings4.GetString(-194638746));
      appearance.WaistSize = info.GetSingle(ResourceStrings4.GetString(-194638731));
      appearance.HipsSize = info.GetSingle(ResourceStrings4.GetString(-194638715));
      appearance.BellySize = info.GetSingle(ResourceStrings4.GetString(-194638778));
      appearance.HeadSizeScale = ActorAppearanceSurrogate.GetSingleOrDefault(info, ResourceStrings4.GetString(-194638396), 1f);
      appearance.ShouldersWidthScale = ActorAppearanceSurrogate.GetSingleOrDefault(info, ResourceStrings4.GetString(-194638360), 1f);
      appearance.ArmsLengthScale = ActorAppearanceSurrogate.GetSingleOrDefault(info, ResourceStrings4.GetString(-194638350), 1f);
      appearance.LegsLengthScale = ActorAppearanceSurrogate.GetSingleOrDefault(info, ResourceStrings4.GetString(-194638824), 1f);
      appearance.FeetSizeScale = ActorAppearanceSurrogate.GetSingleOrDefault(info, ResourceStrings4.GetString(-194638802), 1f);
      appearance.ShirtColor = ActorAppearanceSurrogate.GetColor(info, ResourceStrings4.GetString(-194638076));
      appearance.PantsColor = ActorAppearanceSurrogate.GetColor(info, ResourceStrings4.GetString(-194638059));
      appearance.HandsColor = ActorAppearanceSurrogate.GetColor(info, ResourceStrings4.GetString(-194638042));
      appearance.HeadColor = ActorAppearanceSurrogate.GetColor(info, ResourceStrings4.GetString(-194638025));
      appearance.ShoesColor = ActorAppearanceSurrogate.GetColor(info, ResourceStrings4.GetString(-194638009));
      appearance.ShoeSolesColor = ActorAppearanceSurrogate.GetColorOrDefault(info, ResourceStrings4.GetString(-194637976), appearance.ShoesColor);
      appearance.HairColor = ActorAppearanceSurrogate.GetColor(info, ResourceStrings4.GetString(-194637955));
      appearance.ArmsColor = ActorAppearanceSurrogate.GetColor(info, ResourceStrings4.GetString(-194637939));
      appearance.ShirtLength = info.GetSingle(ResourceStrings4.GetString(-194638700));
      appearance.ClothingModel = (ClothingModel) info.GetValue(ResourceStrings4.GetString(-194638635), typeof (ClothingModel));
      appearance.LongSleeveLength = info.GetSingle(ResourceStrings4.GetString(-194638682));
      appearance.ShortSleeveLength = info.GetSingle(ResourceStrings4.GetString(-194638643));
      return appearance;
    }

    private static float GetSingleOrDefault(SerializationInfo info, string name, float defaultValue)
    {
      try
      {
        return info.GetSingle(name);
      }
      catch (SerializationException)
      {
        return defaultValue;
      }
    }

    private static Color GetColor(SerializationInfo info, string name)
    {
      return (Color) info.GetValue(name, typeof (Color));
    }

    private static Color GetColorOrDefault(SerializationInfo info, string name, Color defaultValue)
    {
      try
      {
        return ActorAppearanceSurrogate.GetColor(info, name);
      }
      catch (SerializationException)
      {
        return defaultValue;
      }
    }
  }

  private sealed class Vector2Surrogate : ISerializationSurrogate
  {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      Vector2 vector = (Vector2) obj;
      info.AddValue(ResourceStrings4.GetString(-194566027), vector.X);
      info.AddValue(ResourceStrings4.GetString(-194558003), vector.Y);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      return new Vector2(info.GetSingle(ResourceStrings4.GetString(-194566027)), info.GetSingle(ResourceStrings4.GetString(-194558003)));
    }
  }

  private sealed class HalfSurrogate : ISerializationSurrogate
  {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      Half half = (Half) obj;
      info.AddValue(ResourceStrings4.GetString(-194574463), half.RawValue);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      return new Half(info.GetUInt16(ResourceStrings4.GetString(-194574463)));
    }
  }

  private sealed class Half4Surrogate : ISerializationSurrogate
  {
    private static readonly Type HalfType = typeof (Half);

    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      Half4 half4 = (Half4) obj;
      info.AddValue(ResourceStrings4.GetString(-194566027), (object) half4.X);
      info.AddValue(ResourceStrings4.GetString(-194558003), (object) half4.Y);
      info.AddValue(ResourceStrings4.GetString(-194558011), (object) half4.Z);
      info.AddValue(ResourceStrings4.GetString(-194613571), (object) half4.W);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      Half x = (Half) info.GetValue(ResourceStrings4.GetString(-194566027), Half4Surrogate.HalfType);
      Half y = (Half) info.GetValue(ResourceStrings4.GetString(-194558003), Half4Surrogate.HalfType);
      Half z = (Half) info.GetValue(ResourceStrings4.GetString(-194558011), Half4Surrogate.HalfType);
      Half w = (Half) info.GetValue(ResourceStrings4.GetString(-194613571), Half4Surrogate.HalfType);
      return new Half4(x, y, z, w);
    }
  }

  private sealed class QuaternionSurrogate : ISerializationSurrogate
  {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      Quaternion quaternion = (Quaternion) obj;
      info.AddValue(ResourceStrings4.GetString(-194566027), quaternion.X);
      info.AddValue(ResourceStrings4.GetString(-194558003), quaternion.Y);
      info.AddValue(ResourceStrings4.GetString(-194558011), quaternion.Z);
      info.AddValue(ResourceStrings4.GetString(-194613571), quaternion.W);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      float x = info.GetSingle(ResourceStrings4.GetString(-194566027));
      float y = info.GetSingle(ResourceStrings4.GetString(-194558003));
      float z = info.GetSingle(ResourceStrings4.GetString(-194558011));
      float w = info.GetSingle(ResourceStrings4.GetString(-194613571));
      return new Quaternion(x, y, z, w);
    }
  }

  private sealed class Vector3Surrogate : ISerializationSurrogate
  {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      Vector3 vector = (Vector3) obj;
      info.AddValue(ResourceStrings4.GetString(-194566027), vector.X);
      info.AddValue(ResourceStrings4.GetString(-194558003), vector.Y);
      info.AddValue(ResourceStrings4.GetString(-194558011), vector.Z);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      float x = info.GetSingle(ResourceStrings4.GetString(-194566027));
      float y = info.GetSingle(ResourceStrings4.GetString(-194558003));
      float z = info.GetSingle(ResourceStrings4.GetString(-194558011));
      return new Vector3(x, y, z);
    }
  }

  private sealed class ColorSurrogate : ISerializationSurrogate
  {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      Color color = (Color) obj;
      info.AddValue(ResourceStrings4.GetString(-194556788), color.R);
      info.AddValue(ResourceStrings4.GetString(-194613629), color.G);
      info.AddValue(ResourceStrings4.GetString(-194613605), color.B);
      info.AddValue(ResourceStrings4.GetString(-194613613), color.A);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      Color color = default (Color);
      try
      {
        color.R = info.GetByte(ResourceStrings4.GetString(-194556788));
        color.G = info.GetByte(ResourceStrings4.GetString(-194613629));
        color.B = info.GetByte(ResourceStrings4.GetString(-194613605));
        color.A = info.GetByte(ResourceStrings4.GetString(-194613613));
      }
      catch (SerializationException)
      {
        uint packed = info.GetUInt32(ResourceStrings4.GetString(-194613589));
        color.R = (byte) (packed >> 16);
        color.G = (byte) (packed >> 8);
        color.B = (byte) packed;
        color.A = (byte) (packed >> 24);
      }
      return color;
    }
  }

  private sealed class Int4Surrogate : ISerializationSurrogate
  {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      Int4 value = (Int4) obj;
      info.AddValue(ResourceStrings4.GetString(-194566027), value.X);
      info.AddValue(ResourceStrings4.GetString(-194558003), value.Y);
      info.AddValue(ResourceStrings4.GetString(-194558011), value.Z);
      info.AddValue(ResourceStrings4.GetString(-194613571), value.W);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      int x = info.GetInt32(ResourceStrings4.GetString(-194566027));
      int y = info.GetInt32(ResourceStrings4.GetString(-194558003));
      int z = info.GetInt32(ResourceStrings4.GetString(-194558011));
      int w = info.GetInt32(ResourceStrings4.GetString(-194613571));
      return new Int4(x, y, z, w);
    }
  }

  private sealed class MatrixSurrogate : ISerializationSurrogate
  {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
      Matrix matrix = (Matrix) obj;
      info.AddValue(ResourceStrings4.GetString(-194557995), matrix.M11);
      info.AddValue(ResourceStrings4.GetString(-194557969), matrix.M12);
      info.AddValue(ResourceStrings4.GetString(-194557959), matrix.M13);
      info.AddValue(ResourceStrings4.GetString(-194613579), matrix.M14);
      info.AddValue(ResourceStrings4.GetString(-194557965), matrix.M21);
      info.AddValue(ResourceStrings4.GetString(-194558451), matrix.M22);
      info.AddValue(ResourceStrings4.GetString(-194558457), matrix.M23);
      info.AddValue(ResourceStrings4.GetString(-194613553), matrix.M24);
      info.AddValue(ResourceStrings4.GetString(-194558447), matrix.M31);
      info.AddValue(ResourceStrings4.GetString(-194558421), matrix.M32);
      info.AddValue(ResourceStrings4.GetString(-194558427), matrix.M33);
      info.AddValue(ResourceStrings4.GetString(-194613543), matrix.M34);
      info.AddValue(ResourceStrings4.GetString(-194613549), matrix.M41);
      info.AddValue(ResourceStrings4.GetString(-194613523), matrix.M42);
      info.AddValue(ResourceStrings4.GetString(-194613529), matrix.M43);
      info.AddValue(ResourceStrings4.GetString(-194613519), matrix.M44);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
      return new Matrix(
        info.GetSingle(ResourceStrings4.GetString(-194557995)),
        info.GetSingle(ResourceStrings4.GetString(-194557969)),
        info.GetSingle(ResourceStrings4.GetString(-194557959)),
        info.GetSingle(ResourceStrings4.GetString(-194613579)),
        info.GetSingle(ResourceStrings4.GetString(-194557965)),
        info.GetSingle(ResourceStrings4.GetString(-194558451)),
        info.GetSingle(ResourceStrings4.GetString(-194558457)),
        info.GetSingle(ResourceStrings4.GetString(-194613553)),
        info.GetSingle(ResourceStrings4.GetString(-194558447)),
        info.GetSingle(ResourceStrings4.GetString(-194558421)),
        info.GetSingle(ResourceStrings4.GetString(-194558427)),
        info.GetSingle(ResourceStrings4.GetString(-194613543)),
        info.GetSingle(ResourceStrings4.GetString(-194613549)),
        info.GetSingle(ResourceStrings4.GetString(-194613523)),
        info.GetSingle(ResourceStrings4.GetString(-194613529)),
        info.GetSingle(ResourceStrings4.GetString(-194613519)));
    }
  }

  public sealed class TypeNameBinder : SerializationBinder
  {
    private readonly Dictionary<string, string> _typeSubstitutions = new Dictionary<string, string>();
    private readonly Dictionary<string, string> _assemblySubstitutions = new Dictionary<string, string>();

    public IDictionary<string, string> GetTypeRenames()
    {
      return _typeSubstitutions;
    }

    public IDictionary<string, string> GetAssemblyRenames()
    {
      return _assemblySubstitutions;
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
      foreach (KeyValuePair<string, string> current in this.GetTypeRenames())
      {
        string oldvalue = !current.Key.Contains<char>(',') ? current.Key + ResourceStrings4.GetString(-194558468) : current.Key;
        string newvalue = !current.Key.Contains<char>(',') ? current.Value + ResourceStrings4.GetString(-194558468) : current.Value;
        assemblyName = assemblyName.Replace(oldvalue, newvalue);
        typeName = typeName.Replace(oldvalue, newvalue);
      }
      foreach (KeyValuePair<string, string> keyValuePair in this.GetAssemblyRenames())
        typeName = typeName.Replace(keyValuePair.Key, keyValuePair.Value);
      return Type.GetType(string.Format(ResourceStrings4.GetString(-194613644), typeName, assemblyName));
    }
  }
}
