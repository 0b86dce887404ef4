/*
 * Static helpers that forward document creation, a confirmation dialog and a value lookup to the
 * engine from ResourceLoader, passing the arguments as an object array along with an identifier
 * string. The file also validates, locally, a name followed by a space-separated suffix.
 * TryParseName splits on the last space and accepts two suffixes taken from resources. Two other
 * suffixes get their own localized errors, and anything else gets an error naming it.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;

static class ScriptBridge2
{
	public static DocumentLoader CreateDocument(DynamicInvoker invoker)
	{
		object[] parameters = new object[1];
		parameters[0] = invoker;
		return (DocumentLoader)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "+1J\\fYd(LK", parameters);
	}
	
	public static bool ShowConfirmDialog(DynamicInvoker invoker, Window owner, string text, int kind)
	{
		object[] parameters = new object[4];
		parameters[0] = invoker;
		parameters[1] = owner;
		parameters[2] = text;
		parameters[3] = kind;
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "^ULY\\Yd(LI", parameters);
	}

	public static bool TryReadValue(string source, out string value)
	{
		object[] parameters = new object[2];
		parameters[0] = source;
		// The engine fills this second slot as the result, and the finally block copies it to
		// value whether the call returns or throws.
		parameters[1] = null;
		ScriptEngine engine = ResourceLoader.GetInvoker();
		Stream stream = ResourceLoader.GetResourceStream();
		try
		{
			return (bool)engine.ejl(stream, "+1J\\fYd(L/", parameters);
		}
		finally
		{
			value = (string)parameters[1];
		}
	}
	
	private static void SplitToFileNameAndExtension(
		string source,
		out string name,
		out string extension)
	{
		name = null;
		extension = null;
		if (string.IsNullOrEmpty(source))
		{
			return;
		}
		// For example, "clip wav" yields name "clip" and extension "wav". When there is no space,
		// or the space comes first or last, the whole text becomes the name and the extension
		// stays null.
		int length = source.LastIndexOf(' ');
		if (length <= 0 || length == source.Length - 1)
		{
			name = source;
			return;
		}
		name = source.Substring(0, length);
		extension = source.Substring(length + 1);
	}
	
	public static bool TryParseName(string source, out string error, out string name)
	{
		if (string.IsNullOrEmpty(source))
		{
			error = LocalizedText.GetTextA();
			name = null;
			return false;
		}
		string result;
		SplitToFileNameAndExtension(source, out name, out result);
		// A missing name or suffix gives the generic error. Name still keeps the split result
		// whenever false is returned after this point.
		if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(result))
		{
			error = LocalizedText.GetTextA();
			return false;
		}
		if (result == ResourceStrings4.GetString(-194522762))
		{
			error = LocalizedText.FormatStringArgB(ResourceStrings4.GetString(-194553234));
			return false;
		}
		if (result == ResourceStrings4.GetString(-194522752))
		{
			error = LocalizedText.FormatStringArgB(ResourceStrings4.GetString(-194522734));
			return false;
		}
		// Only these two suffixes succeed, and they leave error set to null.
		if (result == ResourceStrings4.GetString(-194522726) || result == ResourceStrings4.GetString(-194535052))
		{
			error = null;
			return true;
		}
		error = LocalizedText.FormatStringArgC(result);
		return false;
	}	
}
