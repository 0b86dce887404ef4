// Stand-in for the original's loader of hidden method bodies, whose code lived in resources that
// this source does not hold. It runs no hidden code and decodes nothing: each call that would run
// a hidden body throws NotSupportedException naming the body's key.
global using ActivityLogger = ScriptEngine;
global using Invoker = ScriptEngine;
global using MethodInvoker = ScriptEngine;
global using ResourceBinder = ScriptEngine;
global using ScriptRunner = ScriptEngine;
using System;
using System.IO;

internal static class ResourceLoader
{
    private static readonly ScriptEngine engine = new ScriptEngine();

    internal static ScriptEngine GetInvoker() => engine;
    internal static ScriptEngine GetRunner() => engine;
    internal static ScriptEngine GetBinder() => engine;
    internal static ScriptEngine GetLogger() => engine;
    internal static ScriptEngine GetInstance() => engine;
    internal static ScriptEngine GetScriptHost() => engine;
    internal static ScriptEngine flz() => engine;
    internal static ScriptEngine gdb() => engine;
    internal static ScriptEngine kke() => engine;
    internal static ScriptEngine kzq() => engine;
    internal static ScriptEngine jgh() => engine;
    internal static ScriptEngine oam() => engine;

    // The resource that held the hidden bodies is not part of this source.
    internal static Stream GetResourceStream() => null;
    internal static Stream GetStream() => null;
    internal static Stream GetScriptStream() => null;
    internal static Stream GetScope() => null;
    internal static Stream fma() => null;
    internal static Stream gdc() => null;
    internal static Stream kkf() => null;
    internal static Stream kzr() => null;
    internal static Stream jgi() => null;
    internal static Stream oan() => null;

    // Cursor files: the same application resources that EmbeddedResourceLoader opens.
    internal static Stream OpenFile(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream OpenResourceStream(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream jrj(string path) => EmbeddedResourceLoader.OpenStream(path);
}

internal sealed class ScriptEngine
{
    internal object ejl(Stream code, string key, object[] args) => throw Hidden(key);
    internal object een(Stream code, string key, object[] args) => throw Hidden(key);
    internal object dcs(Stream code, string key, object[] args) => throw Hidden(key);
    internal object hsx(Stream code, string key, object[] args) => throw Hidden(key);
    internal object hor(Stream code, string key, object[] args) => throw Hidden(key);
    internal object Execute(Stream code, string key, object[] args) => throw Hidden(key);
    internal object Evaluate(Stream code, string key, object[] args) => throw Hidden(key);
    internal object Invoke(Stream code, string key, object[] args, object a = null, object b = null) => throw Hidden(key);
    internal object Run(Stream code, string key, object[] args, object a = null, object b = null) => throw Hidden(key);
    internal object ioj(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);
    internal object loi(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);
    internal object lwc(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);
    internal object hac(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);

    private static NotSupportedException Hidden(string key)
    {
        return new NotSupportedException("The hidden method body \"" + key + "\" is not part of this source.");
    }
}
