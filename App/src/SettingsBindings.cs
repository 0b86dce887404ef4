/*
 * Exposes the motion-capture session's settings as a flat list of named entries, each able to read
 * a value from a session, write one back, and convert it to and from text. Typed factory helpers
 * wrap a strongly typed getter and setter in a small accessor object, then hand its boxing Read
 * and unboxing Write methods to Describe. Describe packs them into a SettingDescriptor along with
 * a formatter, a parser and a capability list. Callers look entries up in AllSettings by exact
 * name or by capability, then pair Format with Convert to show a value, and TryParse with Assign
 * to apply one.
 */
using System;using System.Collections.Generic;using System.ComponentModel;using System.Diagnostics.CodeAnalysis;using System.Dynamic;using System.IO;using System.Linq;using System.Runtime.CompilerServices;using System.Text;using SharpDX;using System.Globalization; using Mocap = evveTix.MotionCapture;
/// <summary>
/// Static fields initialise in textual order, so every setting field is built before AllSettings
/// gathers them. The factories only capture delegates, so Culture, declared further down, is first
/// read when a formatter or parser runs.
/// </summary>
internal static class SettingsBindings{
/// <summary>
/// Boolean calibration flags take the PrimaryToggle capability, so they show up when
/// SettingsWithCapability is asked for that item.
/// </summary>
public static readonly IValueFormatter AutoDetectInitialCameraSetting=CreateBoolSetting(ResourceStrings4.GetString(-194560846),SettingsAccessors.Instance.GetAutoDetectInitialCamera,SettingsAccessors.Instance.SetAutoDetectInitialCamera,ActionCatalog.PrimaryToggle);
public static readonly IValueFormatter AutoAdjustFovSetting=CreateBoolSetting(ResourceStrings4.GetString(-194560787),SettingsAccessors.Instance.GetAutoAdjustFov,SettingsAccessors.Instance.SetAutoAdjustFov,ActionCatalog.PrimaryToggle);
/// <summary>
/// The setter casts the parsed int straight to the enum; the cast accepts any int, including values
/// with no named member.
/// </summary>
public static readonly IValueFormatter CalibrationModeSetting=CreateIntSetting(ResourceStrings4.GetString(-194560246),SettingsAccessors.Instance.GetCalibrationMode,(MotionCaptureSession session,int value)=>{session.CalibrationSettings.CalibrationMode=(Mocap.CalibrationMode)value;},ActionCatalog.PrimaryToggle);
public static readonly IValueFormatter CalibrationMarkerSizeSetting=CreateIntSetting(ResourceStrings4.GetString(-194560239),SettingsAccessors.Instance.GetCalibrationMarkerSize,SettingsAccessors.Instance.SetCalibrationMarkerSize,ActionCatalog.PrimaryToggle);
/// <summary>
/// The getter reads the same colour as MarkerColorRgbSetting, turned into a uint through ToRgba.
/// This lets it use the '#'-prefixed hex colour formatter from CreateUIntSetting.
/// </summary>
public static readonly IValueFormatter MarkerColorSetting=CreateUIntSetting(ResourceStrings4.GetString(-194560193),session=>(uint)session.CalibrationSettings.MarkerColor.ToRgba(),SettingsAccessors.Instance.SetMarkerColor,ActionCatalog.PrimaryToggle);
/// <summary>
/// Reads and writes the session's CalibrationMarkerSize as an int, under the SecondaryToggle
/// capability rather than PrimaryToggle.
/// </summary>
public static readonly IValueFormatter MarkerSizeSetting=CreateIntSetting(ResourceStrings4.GetString(-194560162),SettingsAccessors.Instance.GetMarkerSize,(MotionCaptureSession session,int value)=>{session.CalibrationSettings.CalibrationMarkerSize=(Mocap.CalibrationMarkerSize)value;},ActionCatalog.SecondaryToggle);
public static readonly IValueFormatter MarkerColorRgbSetting=CreateUIntSetting(ResourceStrings4.GetString(-194560142),SettingsAccessors.Instance.GetMarkerColor,(MotionCaptureSession session,uint value)=>{session.CalibrationSettings.MarkerColor=SharpDX.Color.FromRgba(value);},ActionCatalog.SecondaryToggle);
/// <summary>
/// CreateTrackingSetting gives every tracking flag a snapshot of ActionCatalog.SlotItems as its
/// capabilities.
/// </summary>
public static readonly IValueFormatter FootTrackingSetting=CreateTrackingSetting(ResourceStrings4.GetString(-194560105),SettingsAccessors.Instance.GetFootTracking,(MotionCaptureSession session,bool value)=>{session.FootTrackingEnabled=value;});
public static readonly IValueFormatter GroundCollisionsSetting=CreateTrackingSetting(ResourceStrings4.GetString(-194560078),SettingsAccessors.Instance.GetGroundCollisions,SettingsAccessors.Instance.SetGroundCollisions);
public static readonly IValueFormatter HeadTrackingSetting=CreateTrackingSetting(ResourceStrings4.GetString(-194560047),SettingsAccessors.Instance.GetHeadTracking,SettingsAccessors.Instance.SetHeadTracking);
public static readonly IValueFormatter ShoulderTrackingSetting=CreateTrackingSetting(ResourceStrings4.GetString(-194560004),session=>session.ShoulderTrackingEnabled,SettingsAccessors.Instance.SetShoulderTracking);
/// <summary>
/// Built with Describe directly because the getter already returns object. The setter unboxes to
/// int, so Assign must receive a boxed int, such as the one ParseInt returns.
/// </summary>
public static readonly IValueFormatter SpineFlexibilitySetting=Describe(ResourceStrings4.GetString(-194560484),FormatInt,ParseInt,SettingsAccessors.Instance.GetSpineFlexibility,(MotionCaptureSession session,object value)=>{session.SpineFlexibility=(int)value;},ActionCatalog.SlotItems);
public static readonly IValueFormatter JointLimitsTypeSetting=Describe(ResourceStrings4.GetString(-194560476),FormatInt,ParseInt,SettingsAccessors.Instance.GetJointLimitsType,SettingsAccessors.Instance.SetJointLimitsType,ActionCatalog.SlotItems);
public static readonly IValueFormatter PredictionTypeSetting=Describe(ResourceStrings4.GetString(-194560436),FormatInt,ParseInt,session=>session.PredictionType,(MotionCaptureSession session,object value)=>{session.PredictionType=(int)value;},ActionCatalog.SlotItems);
/// <summary>
/// Level of detail goes through FormatLevel and ParseLevel, so it appears as one of two labels, not
/// as a number.
/// </summary>
public static readonly IValueFormatter LevelOfDetailSetting=Describe(ResourceStrings4.GetString(-194560430),FormatLevel,ParseLevel,SettingsAccessors.Instance.GetLevelOfDetail,SettingsAccessors.Instance.SetLevelOfDetail,ActionCatalog.SlotItems);
public static readonly IValueFormatter UseOldTrackingAlgorithmSetting=CreateTrackingSetting(ResourceStrings4.GetString(-194560388),SettingsAccessors.Instance.GetUseOldTrackingAlgorithm,(MotionCaptureSession session,bool value)=>{session.UseOldTrackingAlgorithm=value;});
public static readonly IValueFormatter UseGaussianCostSetting=CreateTrackingSetting(ResourceStrings4.GetString(-194560355),SettingsAccessors.Instance.GetUseGaussianCost,SettingsAccessors.Instance.SetUseGaussianCost);
/// <summary>
/// Jitter entries read and write per-limb integers on the project options' JitterRemovalOptions
/// rather than on the session itself. CreateJitterSetting prefixes each name with a shared label.
/// </summary>
public static readonly IValueFormatter TorsoJitterRemoval=CreateJitterSetting(ResourceStrings4.GetString(-194560347),options=>options.Torso,SettingsAccessors.Instance.SetTorso);
public static readonly IValueFormatter LeftArmJitterRemoval=CreateJitterSetting(ResourceStrings4.GetString(-194560335),options=>options.LeftArm,SettingsAccessors.Instance.SetLeftArm);
public static readonly IValueFormatter RightArmJitterRemoval=CreateJitterSetting(ResourceStrings4.GetString(-194560320),SettingsAccessors.Instance.GetRightArm,SettingsAccessors.Instance.SetRightArm);
public static readonly IValueFormatter LeftLegJitterRemoval=CreateJitterSetting(ResourceStrings4.GetString(-194560304),SettingsAccessors.Instance.GetLeftLeg,(evveTix.MotionCapture.JitterRemovalOptions options,int value)=>{options.LeftLeg=value;});
public static readonly IValueFormatter RightLegJitterRemoval=CreateJitterSetting(ResourceStrings4.GetString(-194560273),SettingsAccessors.Instance.GetRightLeg,(evveTix.MotionCapture.JitterRemovalOptions options,int value)=>{options.RightLeg=value;});
public static readonly IValueFormatter HeadJitterRemoval=CreateJitterSetting(ResourceStrings4.GetString(-194560257),SettingsAccessors.Instance.GetHead,SettingsAccessors.Instance.SetHead);
/// <summary>
/// The lambdas only forward to FormatInt and ParseInt. The capability list is a fresh three-item
/// array shared by no other setting.
/// </summary>
public static readonly IValueFormatter SelectedCharacterIndexSetting=Describe(ResourceStrings4.GetString(-194561782),value=>FormatInt(value),text=>ParseInt(text),session=>session.SelectedCharacterIndex,SettingsAccessors.Instance.SetCharacterIndex,new INamedItem[]{ActionCatalog.TakeClipItem,ActionCatalog.BatchBoneExportItem,ActionCatalog.BatchPointCloudItem});
/// <summary>
/// String settings share one escaping formatter and parser, so multi-line text such as paths or
/// names survives the round trip through a single-line text form.
/// </summary>
public static readonly IValueFormatter CharacterPathSetting=CreateStringSetting(ResourceStrings4.GetString(-194561751),session=>session.GetLastExportPath(),SettingsAccessors.Instance.SetCharacterPath,ActionCatalog.TakeClipItem,ActionCatalog.BatchBoneExportItem,ActionCatalog.BatchPointCloudItem);
public static readonly IValueFormatter CharacterSourceSetting=CreateStringSetting(ResourceStrings4.GetString(-194561737),session=>session.GetLastImportPath(),(MotionCaptureSession session,string value)=>{session.SetLastImportPath(value);},ActionCatalog.TakeClipItem);
public static readonly IValueFormatter CharacterNameSetting=CreateStringSetting(ResourceStrings4.GetString(-194561698),session=>session.GetLastSessionPath(),SettingsAccessors.Instance.SetCharacterName,ActionCatalog.TakeClipItem,ActionCatalog.BatchBoneExportItem,ActionCatalog.BatchPointCloudItem);
public static readonly IValueFormatter AdvancedMotionTransferSetting=CreateBoolSetting(ResourceStrings4.GetString(-194561670),session=>session.AdvancedMotionTransferEnabled,(MotionCaptureSession session,bool value)=>{session.AdvancedMotionTransferEnabled=value;},ActionCatalog.TakeClipItem);
public static readonly IValueFormatter RecenterOnExportSetting=CreateBoolSetting(ResourceStrings4.GetString(-194561639),SettingsAccessors.Instance.GetRecenterOnExport,(MotionCaptureSession session,bool value)=>{session.Project.GetOptions().RecenterOnExportEnabled=value;},ActionCatalog.TakeClipItem);
public static readonly IValueFormatter ExportTPoseSetting=CreateBoolSetting(ResourceStrings4.GetString(-194561606),session=>session.Project.GetOptions().ExportTPoseEnabled,(MotionCaptureSession session,bool value)=>{session.Project.GetOptions().ExportTPoseEnabled=value;},ActionCatalog.TakeClipItem);
public static readonly IValueFormatter ExportCamerasSetting=CreateBoolSetting(ResourceStrings4.GetString(-194561583),SettingsAccessors.Instance.GetExportCameras,SettingsAccessors.Instance.SetExportCameras,ActionCatalog.TakeClipItem);
public static readonly IValueFormatter ExportLoopAnimationSetting=CreateBoolSetting(ResourceStrings4.GetString(-194561562),session=>session.Project.GetOptions().ExportLoopAnimationEnabled,SettingsAccessors.Instance.SetExportLoopAnimation,ActionCatalog.TakeClipItem);
public static readonly IValueFormatter ExportStoreRemovedTranslationSetting=CreateBoolSetting(ResourceStrings4.GetString(-194562036),session=>session.Project.GetOptions().ExportStoreRemovedTranslationToRootEnabled,SettingsAccessors.Instance.SetExportStoreRemovedTranslation,ActionCatalog.TakeClipItem);
/// <summary>
/// The frame rate is parsed by ParseFloat, which allows a sign and a decimal point but no exponent.
/// "29.97" parses, while "3e1" yields null and TryParse reports failure.
/// </summary>
public static readonly IValueFormatter ExportFramesPerSecondSetting=CreateFloatSetting(ResourceStrings4.GetString(-194562012),session=>session.Project.GetOptions().ExportFramesPerSecond,(MotionCaptureSession session,float value)=>{session.Project.GetOptions().ExportFramesPerSecond=value;},ActionCatalog.TakeClipItem);
/// <summary>
/// The text form comes from the descriptor's ToString, and writing parses it back with
/// ExportProfile.Parse before handing the result to the session.
/// </summary>
public static readonly IValueFormatter TargetCharacterDescriptorSetting=CreateStringSetting(ResourceStrings4.GetString(-194561972),session=>session.TargetCharacterDescriptor.ToString(),(session,value)=>ApplyTargetDescriptor(session,value),ActionCatalog.TakeClipItem);
/// <summary>
/// Carries the whole transfer profile as text. Reading yields null when the session declines to
/// write one, and writing ignores null or empty text.
/// </summary>
public static readonly IValueFormatter SerializedDescriptorSetting=CreateStringSetting(ResourceStrings4.GetString(-194561965),SettingsAccessors.Instance.GetTargetDescriptor,SettingsAccessors.Instance.SetTargetDescriptor,ActionCatalog.TakeClipItem);
/// <summary>
/// The array order is the order callers enumerate. TryFindSetting returns the first match, so if
/// two entries shared a name, the earlier one would win. AsReadOnly wraps the copied list, so
/// callers cannot add or remove entries.
/// </summary>
public static readonly IList<IValueFormatter> AllSettings=new IValueFormatter[]{SelectedCharacterIndexSetting,AutoDetectInitialCameraSetting,AutoAdjustFovSetting,CalibrationModeSetting,CalibrationMarkerSizeSetting,MarkerColorSetting,MarkerSizeSetting,MarkerColorRgbSetting,FootTrackingSetting,GroundCollisionsSetting,HeadTrackingSetting,ShoulderTrackingSetting,SpineFlexibilitySetting,JointLimitsTypeSetting,PredictionTypeSetting,LevelOfDetailSetting,UseOldTrackingAlgorithmSetting,UseGaussianCostSetting,TorsoJitterRemoval,LeftArmJitterRemoval,RightArmJitterRemoval,LeftLegJitterRemoval,RightLegJitterRemoval,HeadJitterRemoval,CharacterPathSetting,CharacterSourceSetting,CharacterNameSetting,AdvancedMotionTransferSetting,RecenterOnExportSetting,ExportTPoseSetting,ExportCamerasSetting,ExportLoopAnimationSetting,ExportStoreRemovedTranslationSetting,ExportFramesPerSecondSetting,TargetCharacterDescriptorSetting,SerializedDescriptorSetting}.ToList().AsReadOnly();
/// <summary>
/// Assembles one entry from its six parts. Capabilities is stored as the list passed in, without
/// copying, and is later searched with Contains.
/// </summary>
private static SettingDescriptor Describe(string name,Func<object,string> formatter,Func<string,object> parser,Func<MotionCaptureSession,object> getter,Action<MotionCaptureSession,object> setter,IList<INamedItem> capabilities){var descriptor=new SettingDescriptor{Name=name};descriptor.SetFormatter(formatter);descriptor.SetParser(parser);descriptor.SetGetter(getter);descriptor.SetSetter(setter);descriptor.SetCapabilities(capabilities);return descriptor;}
/// <summary>
/// The accessor object keeps the typed delegates. Its ReadBool boxes the result for the
/// object-based getter, and WriteBool unboxes, so Assign throws InvalidCastException for anything
/// but a boxed bool.
/// </summary>
private static IValueFormatter CreateBoolSetting(string name,Func<MotionCaptureSession,bool> getter,Action<MotionCaptureSession,bool> setter,params INamedItem[] capabilities){var accessor=new BoolSettingAccessor{BoolGetter=getter,BoolSetter=setter};return Describe(name,FormatBool,ParseBool,accessor.ReadBool,accessor.WriteBool,capabilities);}
private static IValueFormatter CreateIntSetting(string name,Func<MotionCaptureSession,int> getter,Action<MotionCaptureSession,int> setter,params INamedItem[] capabilities){var accessor=new IntSettingAccessor{IntGetter=getter,IntSetter=setter};return Describe(name,FormatInt,ParseInt,accessor.ReadInt,accessor.WriteInt,capabilities);}
/// <summary>
/// Every uint setting is treated as a colour: it is formatted as a prefixed hex string and parsed
/// only from text that starts with '#'.
/// </summary>
private static IValueFormatter CreateUIntSetting(string name,Func<MotionCaptureSession,uint> getter,Action<MotionCaptureSession,uint> setter,params INamedItem[] capabilities){var accessor=new UIntSettingAccessor{UIntGetter=getter,UIntSetter=setter};return Describe(name,FormatColor,ParseColor,accessor.ReadUInt,accessor.WriteUInt,capabilities);}
private static IValueFormatter CreateFloatSetting(string name,Func<MotionCaptureSession,float> getter,Action<MotionCaptureSession,float> setter,params INamedItem[] capabilities){var accessor=new FloatSettingAccessor{FloatGetter=getter,FloatSetter=setter};return Describe(name,FormatFloat,ParseFloat,accessor.ReadFloat,accessor.WriteFloat,capabilities);}
/// <summary>
/// ToArray copies SlotItems once, when the field is initialised, so each tracking setting holds its
/// own array.
/// </summary>
private static IValueFormatter CreateTrackingSetting(string name,Func<MotionCaptureSession,bool> getter,Action<MotionCaptureSession,bool> setter)=>CreateBoolSetting(name,getter,setter,ActionCatalog.SlotItems.ToArray());
/// <summary>
/// The getter and setter act on JitterRemovalOptions, which the accessor fetches from
/// session.Project.GetOptions() on every call rather than caching. Every jitter setting carries
/// only the SlotLoopItem capability.
/// </summary>
private static IValueFormatter CreateJitterSetting(string name,Func<Mocap.JitterRemovalOptions,int> getter,Action<Mocap.JitterRemovalOptions,int> setter){var accessor=new JitterSettingAccessor{JitterGetter=getter,JitterSetter=setter};return Describe(ResourceStrings4.GetString(-194561935)+name,FormatInt,ParseInt,accessor.ReadJitter,accessor.WriteJitter,new INamedItem[]{ActionCatalog.SlotLoopItem});}
/// <summary>
/// Formatting maps null to an empty string, swaps one resource marker for another, and turns each
/// '\n' into '\r', so the output holds no line feeds. The parser is EscapeText, cached in
/// DefaultParser by whichever string setting is built first and reused by the rest. It never
/// returns null, so TryParse always succeeds for string settings.
/// </summary>
private static IValueFormatter CreateStringSetting(string name,Func<MotionCaptureSession,string> getter,Action<MotionCaptureSession,string> setter,params INamedItem[] capabilities){var accessor=new StringSettingAccessor{StringGetter=getter,StringSetter=setter};return Describe(name,value=>value?.ToString().Replace(ResourceStrings4.GetString(-194570251),ResourceStrings4.GetString(-194560838)).Replace('\n','\r')??string.Empty,SettingsAccessors.DefaultParser??(SettingsAccessors.DefaultParser=SettingsAccessors.Instance.EscapeText),accessor.ReadString,accessor.WriteString,capabilities);}
/// <summary>
/// Parsing happens before the session is touched, so if ExportProfile.Parse throws, the session
/// keeps its previous descriptor.
/// </summary>
private static void ApplyTargetDescriptor(MotionCaptureSession session,string text){var profile=ExportProfile.Parse(text);session.SetTargetCharacterDescriptor(profile);}
/// <summary>
/// The writer's text is returned only when WriteTransferProfile reports success; otherwise the
/// result is null and Format shows an empty string.
/// </summary>
private static string SerializeTargetDescriptor(MotionCaptureSession session){var writer=new StringWriter();if(session.WriteTransferProfile(writer))return writer.ToString();return null;}
/// <summary>
/// Null or empty text is skipped, so clearing the field never resets the session's profile.
/// </summary>
private static void DeserializeTargetDescriptor(MotionCaptureSession session,string text){if(!string.IsNullOrEmpty(text))session.ImportTransferProfile(new StringReader(text));}
/// <summary>
/// Each call builds a new list in AllSettings order, holding the entries whose capability list
/// contains the given item. An item no entry carries yields an empty list.
/// </summary>
public static IList<IValueFormatter> SettingsWithCapability(INamedItem capability){var matcher=new CapabilityMatcher{RequiredCapability=capability};return AllSettings.Where(new Func<IValueFormatter,bool>(matcher.MatchesCapability)).ToList();}
/// <summary>
/// Anything that is not a bool, null included, formats as a third fallback string instead of
/// throwing.
/// </summary>
private static string FormatBool(object value)=>value is bool flag?(flag?ResourceStrings4.GetString(-194561868):ResourceStrings4.GetString(-194561862)):ResourceStrings4.GetString(-194561900);
/// <summary>
/// Matching is exact and case-sensitive against the two labels FormatBool emits. Any other text
/// returns null, which TryParse reports as failure.
/// </summary>
private static object ParseBool(string text)=>text==ResourceStrings4.GetString(-194561868)? true : (text==ResourceStrings4.GetString(-194561862)? false : null);
/// <summary>
/// Any positive level gets one label, and zero or a negative level gets the other. For example,
/// level 3 formats with the positive label and then parses back as 1, so the exact number is not
/// kept.
/// </summary>
private static string FormatLevel(object value)=>value is int level?(level>0?ResourceStrings4.GetString(-194561832):ResourceStrings4.GetString(-194561843)):ResourceStrings4.GetString(-194561900);
/// <summary>
/// The ternaries yield a boxed 1, 0, or null for unknown text, so the result works with the int
/// unboxing in SetLevelOfDetail.
/// </summary>
private static object ParseLevel(string text)=>text==ResourceStrings4.GetString(-194561832)? 1 : text==ResourceStrings4.GetString(-194561843)? 0 : null;
/// <summary>
/// ParseInt uses NumberStyles.Integer, so "  -3 " gives -3, while "3.5" and "2147483648" (one past
/// int.MaxValue) give null. ParseColor needs a leading '#', then reads hex digits: "#FF00FF80"
/// gives 4278255488, while "FF00FF80", "#0xFF" and nine or more significant digits give null.
/// ParseFloat reads with the invariant culture, so the decimal separator is '.'.
/// </summary>
private static string FormatInt(object value) =>value is int number?number.ToString(Culture):ResourceStrings4.GetString(-194561900);private static string FormatColor(object value) =>value is uint color?ResourceStrings4.GetString(-194566019)+color.ToString(ResourceStrings4.GetString(-194561838),Culture):ResourceStrings4.GetString(-194561900);private static object ParseInt(string text) =>!string.IsNullOrEmpty(text)&&int.TryParse(text,NumberStyles.Integer,Culture,out var number)? number : null;private static object ParseColor(string text) =>!string.IsNullOrEmpty(text)&&text[0]=='#'&&uint.TryParse(text.Substring(1),NumberStyles.HexNumber,Culture,out var color)? color : null;private static string FormatFloat(object value) =>value is float number?number.ToString(ResourceStrings4.GetString(-194561813),Culture):ResourceStrings4.GetString(-194561900);private static object ParseFloat(string text){if(string.IsNullOrEmpty(text))return null;var styles=NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite|NumberStyles.AllowLeadingSign|NumberStyles.AllowDecimalPoint;return float.TryParse(text,styles,Culture,out var number)? number : null;}
/// <summary>
/// TryFindSetting compares names with ordinal, case-sensitive equality and returns false with a
/// null setting when nothing matches. In SettingDescriptor, TryParse treats a null parser result as
/// failure, and ToString returns Name, so the descriptor displays by its name in lists.
/// </summary>
private static readonly System.Globalization.CultureInfo Culture=System.Globalization.CultureInfo.InvariantCulture;public static bool TryFindSetting(string name,out IValueFormatter setting){var matcher=new NameMatcher{SearchName=name};setting=AllSettings.FirstOrDefault(matcher.MatchesName);return setting!=null;}private sealed class SettingDescriptor:IValueFormatter{private string name;private Func<object,string> formatter;private Func<string,object> parser;private Func<MotionCaptureSession,object> getter;private Action<MotionCaptureSession,object> setter;private IList<INamedItem> capabilities;public string Name{get=>name;set=>name=value;}public string Format(object value)=>GetFormatter()(value);public bool TryParse(string text,out object value)=>(value=GetParser()(text))!=null;public object Convert(MotionCaptureSession session)=>GetGetter()(session);public void Assign(MotionCaptureSession session,object value)=>GetSetter()(session,value);public bool Accepts(INamedItem capability)=>GetCapabilities().Contains(capability);public Func<object,string> GetFormatter(){return formatter;}public void SetFormatter(Func<object,string> value){formatter=value;}public Func<string,object> GetParser(){return parser;}public void SetParser(Func<string,object> value){parser=value;}public Func<MotionCaptureSession,object> GetGetter(){return getter;}public void SetGetter(Func<MotionCaptureSession,object> value){getter=value;}public Action<MotionCaptureSession,object> GetSetter(){return setter;}public void SetSetter(Action<MotionCaptureSession,object> value){setter=value;}public IList<INamedItem> GetCapabilities(){return capabilities;}public void SetCapabilities(IList<INamedItem> value){capabilities=value;}public override string ToString(){return Name;}}
/// <summary>
/// Holds the search name so an instance method can act as the predicate for FirstOrDefault.
/// </summary>
private sealed class NameMatcher{public string SearchName;internal bool MatchesName(IValueFormatter candidate)=>candidate.Name==SearchName;}
/// <summary>
/// Holds the required capability so MatchesCapability can serve as the filter in
/// SettingsWithCapability. Matching defers to each candidate's Accepts.
/// </summary>
private sealed class CapabilityMatcher{public INamedItem RequiredCapability;internal bool MatchesCapability(IValueFormatter candidate)=>candidate.Accepts(RequiredCapability);}
/// <summary>
/// Bridges typed int delegates to the object-based descriptor shape. The reader boxes, and the
/// writer unboxes, which throws if the value is not exactly an int.
/// </summary>
private sealed class IntSettingAccessor{public Func<MotionCaptureSession,int> IntGetter;public Action<MotionCaptureSession,int> IntSetter;internal object ReadInt(MotionCaptureSession session)=>IntGetter(session);internal void WriteInt(MotionCaptureSession session,object value)=>IntSetter(session,(int)value);}
/// <summary>
/// Both methods reach JitterRemovalOptions through the session's project options on each call, so
/// they act on whatever options object the project returns at that moment.
/// </summary>
private sealed class JitterSettingAccessor{public Func<Mocap.JitterRemovalOptions,int> JitterGetter;public Action<Mocap.JitterRemovalOptions,int> JitterSetter;internal object ReadJitter(MotionCaptureSession session)=>JitterGetter(session.Project.GetOptions().JitterRemovalOptions);internal void WriteJitter(MotionCaptureSession session,object value)=>JitterSetter(session.Project.GetOptions().JitterRemovalOptions,(int)value);}
/// <summary>
/// WriteFloat unboxes to float, so a boxed double or int passed to Assign throws. ParseFloat
/// returns a float, which matches.
/// </summary>
private sealed class FloatSettingAccessor{public Func<MotionCaptureSession,float> FloatGetter;public Action<MotionCaptureSession,float> FloatSetter;internal object ReadFloat(MotionCaptureSession session)=>FloatGetter(session);internal void WriteFloat(MotionCaptureSession session,object value)=>FloatSetter(session,(float)value);}
/// <summary>
/// Used for colour values. WriteUInt needs a boxed uint such as ParseColor returns, and a boxed int
/// will not unbox to it.
/// </summary>
private sealed class UIntSettingAccessor{public Func<MotionCaptureSession,uint> UIntGetter;public Action<MotionCaptureSession,uint> UIntSetter;internal object ReadUInt(MotionCaptureSession session)=>UIntGetter(session);internal void WriteUInt(MotionCaptureSession session,object value)=>UIntSetter(session,(uint)value);}
/// <summary>
/// Same boxing bridge for bools. ParseBool's boxed true or false unbox cleanly in WriteBool.
/// </summary>
private sealed class BoolSettingAccessor{public Func<MotionCaptureSession,bool> BoolGetter;public Action<MotionCaptureSession,bool> BoolSetter;internal object ReadBool(MotionCaptureSession session)=>BoolGetter(session);internal void WriteBool(MotionCaptureSession session,object value)=>BoolSetter(session,(bool)value);}
/// <summary>
/// Single shared instance whose methods serve as method-group getters and setters for the setting
/// fields. DefaultParser caches the string parser that CreateStringSetting installs.
/// </summary>
[Serializable]
private sealed class SettingsAccessors{public static readonly SettingsAccessors Instance=new SettingsAccessors();public static Func<object,string> DefaultFormatter=null;public static Func<string,object> DefaultParser=null;
/// <summary>
/// Reverses the formatter's marker swap by replacing the second resource string with the first.
/// Null input becomes empty text, so the result is never null. A '\r' produced by the formatter is
/// not turned back into '\n'.
/// </summary>
internal object EscapeText(string text){return (text??string.Empty).Replace(ResourceStrings4.GetString(-194560838),ResourceStrings4.GetString(-194570251));}
/// <summary>
/// Plain forwarding to the session's calibration settings, one getter and setter pair per flag.
/// </summary>
internal bool GetAutoDetectInitialCamera(MotionCaptureSession session) =>session.CalibrationSettings.AutoDetectInitialCamera;internal void SetAutoDetectInitialCamera(MotionCaptureSession session,bool value) =>session.CalibrationSettings.AutoDetectInitialCamera=value;
/// <summary>
/// Enum-backed values are exposed as int. CalibrationMarkerSize is read by both
/// GetCalibrationMarkerSize and GetMarkerSize, so two entries show the same field.
/// </summary>
internal bool GetAutoAdjustFov(MotionCaptureSession session) =>session.CalibrationSettings.AutoAdjustFOV;internal void SetAutoAdjustFov(MotionCaptureSession session,bool value) =>session.CalibrationSettings.AutoAdjustFOV=value;internal int GetCalibrationMode(MotionCaptureSession session) =>(int)session.CalibrationSettings.CalibrationMode;internal int GetCalibrationMarkerSize(MotionCaptureSession session) =>(int)session.CalibrationSettings.CalibrationMarkerSize;internal void SetCalibrationMarkerSize(MotionCaptureSession session,int value) =>session.CalibrationSettings.CalibrationMarkerSize=(Mocap.CalibrationMarkerSize)value;internal int GetMarkerSize(MotionCaptureSession session) =>(int)session.CalibrationSettings.CalibrationMarkerSize;
/// <summary>
/// SharpDX Color packs to an int through ToRgba, and the uint cast keeps the bits unchanged, so the
/// value round-trips through FromRgba in SetMarkerColor.
/// </summary>
internal void SetMarkerColor(MotionCaptureSession session,uint value) =>session.CalibrationSettings.MarkerColor=SharpDX.Color.FromRgba(value);internal uint GetMarkerColor(MotionCaptureSession session) =>(uint)session.CalibrationSettings.MarkerColor.ToRgba();internal bool GetFootTracking(MotionCaptureSession session) =>session.FootTrackingEnabled;internal bool GetGroundCollisions(MotionCaptureSession session) =>session.GroundCollisionsEnabled;
/// <summary>
/// Object-typed members serve entries built with Describe directly. Their setters unbox to int, and
/// the jitter setters write into the options object passed to them.
/// </summary>
internal void SetGroundCollisions(MotionCaptureSession session,bool value) =>session.GroundCollisionsEnabled=value;internal bool GetHeadTracking(MotionCaptureSession session) =>session.HeadTrackingEnabled;internal void SetHeadTracking(MotionCaptureSession session,bool value) =>session.HeadTrackingEnabled=value;internal void SetShoulderTracking(MotionCaptureSession session,bool value) =>session.ShoulderTrackingEnabled=value;internal object GetSpineFlexibility(MotionCaptureSession session) =>session.SpineFlexibility;internal object GetJointLimitsType(MotionCaptureSession session) =>session.JointLimitsType;internal void SetJointLimitsType(MotionCaptureSession session,object value) =>session.JointLimitsType=(int)value;internal object GetLevelOfDetail(MotionCaptureSession session) =>session.LevelOfDetail;internal void SetLevelOfDetail(MotionCaptureSession session,object value) =>session.LevelOfDetail=(int)value;internal bool GetUseOldTrackingAlgorithm(MotionCaptureSession session) =>session.UseOldTrackingAlgorithm;internal bool GetUseGaussianCost(MotionCaptureSession session) =>session.UseGaussianCostForTracking;internal void SetUseGaussianCost(MotionCaptureSession session,bool value) =>session.UseGaussianCostForTracking=value;internal void SetTorso(Mocap.JitterRemovalOptions options,int value) =>options.Torso=value;internal void SetLeftArm(Mocap.JitterRemovalOptions options,int value) =>options.LeftArm=value;internal int GetRightArm(Mocap.JitterRemovalOptions options) =>options.RightArm;internal void SetRightArm(Mocap.JitterRemovalOptions options,int value) =>options.RightArm=value;internal int GetLeftLeg(Mocap.JitterRemovalOptions options) =>options.LeftLeg;internal int GetRightLeg(Mocap.JitterRemovalOptions options) =>options.RightLeg;internal int GetHead(Mocap.JitterRemovalOptions options) =>options.Head;internal void SetHead(Mocap.JitterRemovalOptions options,int value) =>options.Head=value;internal void SetCharacterIndex(MotionCaptureSession session,object value) =>session.SelectedCharacterIndex=(int)value;internal void SetCharacterPath(MotionCaptureSession session,string value) =>session.SetLastExportPath(value);internal void SetCharacterName(MotionCaptureSession session,string value) =>session.SetLastSessionPath(value);
/// <summary>
/// The export flags are read from and written to session.Project.GetOptions(). The descriptor
/// methods route to SerializeTargetDescriptor and DeserializeTargetDescriptor, keeping their null
/// and empty handling.
/// </summary>
internal bool GetRecenterOnExport(MotionCaptureSession session) =>session.Project.GetOptions().RecenterOnExportEnabled;internal bool GetExportCameras(MotionCaptureSession session) =>session.Project.GetOptions().ExportCamerasEnabled;internal void SetExportCameras(MotionCaptureSession session,bool value) =>session.Project.GetOptions().ExportCamerasEnabled=value;internal void SetExportLoopAnimation(MotionCaptureSession session,bool value) =>session.Project.GetOptions().ExportLoopAnimationEnabled=value;internal void SetExportStoreRemovedTranslation(MotionCaptureSession session,bool value) =>session.Project.GetOptions().ExportStoreRemovedTranslationToRootEnabled=value;internal string GetTargetDescriptor(MotionCaptureSession session) =>SettingsBindings.SerializeTargetDescriptor(session);internal void SetTargetDescriptor(MotionCaptureSession session,string value) =>SettingsBindings.DeserializeTargetDescriptor(session,value);}
/// <summary>
/// WriteString uses a reference cast, so null passes through to the setter. The parser feeding it,
/// EscapeText, always returns a string.
/// </summary>
private sealed class StringSettingAccessor{public Func<MotionCaptureSession,string> StringGetter;public Action<MotionCaptureSession,string> StringSetter;internal object ReadString(MotionCaptureSession session)=>StringGetter(session);internal void WriteString(MotionCaptureSession session,object value)=>StringSetter(session,(string)value);}
}
