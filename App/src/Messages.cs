using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Messages
{
	private static System.Resources.ResourceManager resourceManager;

	private static CultureInfo culture;

	internal static System.Resources.ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new System.Resources.ResourceManager(ResourceStrings4.GetString(-194583097), typeof(Messages).Assembly);
		}
		return resourceManager;
	}

	internal static CultureInfo GetCulture()
	{
		return culture;
	}

	internal static void SetCulture(CultureInfo value)
	{
		culture = value;
	}

	internal static string GetString1()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194583086), culture);
	}

	internal static string GetString2()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194583052), culture);
	}

	internal static string GetString3()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194583507), culture);
	}

	internal static string GetString4()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194583457), culture);
	}

	internal static string GetString5()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194583436), culture);
	}

	internal static string GetString6()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194583378), culture);
	}

	internal static string GetString7()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194583333), culture);
	}

	internal static string GetString8()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194583298), culture);
	}

	internal static string GetString9()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582743), culture);
	}

	internal static string GetString10()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582706), culture);
	}

	internal static string GetString11()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582673), culture);
	}

	internal static string GetString12()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582644), culture);
	}

	internal static string GetString13()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582639), culture);
	}

	internal static string GetString14()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582605), culture);
	}

	internal static string GetString15()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582548), culture);
	}

	internal static string GetString16()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582541), culture);
	}

	internal static string GetString17()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582993), culture);
	}

	internal static string GetString18()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582972), culture);
	}

	internal static string GetString19()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582954), culture);
	}

	internal static string GetString20()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582928), culture);
	}

	internal static string GetString21()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582884), culture);
	}

	internal static string GetString22()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582877), culture);
	}

	internal static string GetString23()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582846), culture);
	}

	internal static string GetString24()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194582785), culture);
	}

	internal static string GetString25()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584276), culture);
	}

	internal static string GetString26()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584226), culture);
	}

	internal static string GetString27()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584182), culture);
	}

	internal static string GetString28()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584157), culture);
	}

	internal static string GetString29()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584099), culture);
	}

	internal static string GetString30()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584565), culture);
	}

	internal static string GetString31()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584532), culture);
	}

	internal static string GetString32()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584508), culture);
	}

	internal static string GetString33()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584456), culture);
	}

	internal static string GetString34()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584424), culture);
	}

	internal static string GetString35()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584397), culture);
	}

	internal static string GetString36()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584363), culture);
	}

	internal static string GetString37()
	{
		return GetResourceManager().GetString(ResourceStrings4.GetString(-194584324), culture);
	}
}
