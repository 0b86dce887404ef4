using System.Collections.Generic;

internal sealed class ScanCode
{
  public readonly string Name;
  public readonly string Code;
  public readonly DynamicInvoker.BindingTarget Group;
  public readonly DynamicInvoker.BindingTarget Subgroup;

  private ScanCode(string name, string code, DynamicInvoker.BindingTarget group, DynamicInvoker.BindingTarget subgroup)
  {
    Name = name;
    Code = code;
    Group = group;
    Subgroup = subgroup;
  }

  public static readonly ScanCode Option0 = new ScanCode(ResourceStrings4.GetString(-194522710), ResourceStrings4.GetString(-194522704),
    DynamicInvoker.BindingTarget.None, DynamicInvoker.BindingTarget.None);
  public static readonly ScanCode Option1 = new ScanCode(ResourceStrings4.GetString(-194522679), ResourceStrings4.GetString(-194522657),
    DynamicInvoker.BindingTarget.First, DynamicInvoker.BindingTarget.None);
  public static readonly ScanCode Option2 = new ScanCode(ResourceStrings4.GetString(-194522648), ResourceStrings4.GetString(-194522628),
    DynamicInvoker.BindingTarget.Second, DynamicInvoker.BindingTarget.None);
  public static readonly ScanCode Option3 = new ScanCode(ResourceStrings4.GetString(-194522635), ResourceStrings4.GetString(-194523108),
    DynamicInvoker.BindingTarget.Third, DynamicInvoker.BindingTarget.None);
  public static readonly ScanCode Option4 = new ScanCode(ResourceStrings4.GetString(-194523115), ResourceStrings4.GetString(-194523097),
    DynamicInvoker.BindingTarget.Fourth, DynamicInvoker.BindingTarget.None);
  public static readonly ScanCode Option5 = new ScanCode(ResourceStrings4.GetString(-194523088), ResourceStrings4.GetString(-194523051),
    DynamicInvoker.BindingTarget.Third, DynamicInvoker.BindingTarget.Second);
  public static readonly ScanCode Option6 = new ScanCode(ResourceStrings4.GetString(-194523026), ResourceStrings4.GetString(-194522994),
    DynamicInvoker.BindingTarget.Fourth, DynamicInvoker.BindingTarget.Second);
  public static readonly ScanCode Option7 = new ScanCode(ResourceStrings4.GetString(-194523001), ResourceStrings4.GetString(-194522949),
    DynamicInvoker.BindingTarget.Second, DynamicInvoker.BindingTarget.First);
  public static readonly ScanCode Option8 = new ScanCode(ResourceStrings4.GetString(-194522956), ResourceStrings4.GetString(-194522901),
    DynamicInvoker.BindingTarget.Third, DynamicInvoker.BindingTarget.First);
  public static readonly ScanCode Option9 = new ScanCode(ResourceStrings4.GetString(-194522908), ResourceStrings4.GetString(-194522362),
    DynamicInvoker.BindingTarget.Fourth, DynamicInvoker.BindingTarget.First);

  private static readonly IEnumerable<ScanCode> All = new ScanCode[]
  {
    Option1, Option2, Option3, Option4, Option5, Option6, Option7, Option8, Option9
  };

  public static ScanCode FromCode(string code)
  {
    code = code ?? string.Empty;

    foreach (ScanCode scanCode in All)
    {
      if (scanCode.Code == code)
        return scanCode;
    }

    return Option0;
  }

  public bool RunScript()
  {
    object[] args = new object[1];
    args[0] = this;

    return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "", args);
  }

  public bool TryRunScript(DynamicInvoker.BindingTarget target, out string message)
  {
    object[] args = new object[3];
    args[0] = this;
    args[1] = target;
    args[2] = null;

    ScriptEngine engine = ResourceLoader.GetInvoker();
    System.IO.Stream stream = ResourceLoader.GetResourceStream();

    bool result;
    try
    {
      result = (bool)engine.Invoke(stream, "caU?lYd(L2", args);
    }
    finally
    {
      message = (string)args[2];
    }
    return result;
  }

  public override string ToString()
  {
    return Name;
  }
}
