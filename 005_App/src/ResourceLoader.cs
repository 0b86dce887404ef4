// Stand-in for the original's loader of hidden method bodies, whose code lived in resources that
// this source does not hold. It runs no hidden code and decodes nothing: each call that would run
// a hidden body throws NotSupportedException naming the body's key. The files name the loader and
// the engine it hands out under several names; each name below stands for the same class.
global using AssemblyResources = ResourceLoader;
global using EmbeddedResources = ResourceLoader;
global using ExportServices = ResourceLoader;
global using HostRegistry = ResourceLoader;
global using HostServices = ResourceLoader;
global using ReflectionHelper = ResourceLoader;
global using ResourceAccess = ResourceLoader;
global using ResourceHelper = ResourceLoader;
global using ResourceLoader2 = ResourceLoader;
global using ResourceLocator = ResourceLoader;
global using ScriptLoader = ResourceLoader;
global using ScriptResources = ResourceLoader;
global using ActivityLogger = ScriptEngine;
global using DynamicInvoker = ScriptEngine;
global using Invoker = ScriptEngine;
global using MessageDispatcher = ScriptEngine;
global using MethodInvoker = ScriptEngine;
global using ObjectInvoker = ScriptEngine;
global using ResourceBinder = ScriptEngine;
global using ResourceInvoker = ScriptEngine;
global using ScriptHost = ScriptEngine;
global using ScriptRunner = ScriptEngine;
global using StreamDispatcher = ScriptEngine;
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
    internal static ScriptEngine GetHost() => engine;
    internal static ScriptEngine GetScriptEngine() => engine;
    internal static ScriptEngine GetScriptRunner() => engine;
    internal static ScriptEngine GetDispatcher() => engine;
    internal static ScriptEngine GetWriter() => engine;
    internal static ScriptEngine inr() => engine;
    internal static ScriptEngine fos() => engine;
    internal static ScriptEngine ktv() => engine;
    internal static ScriptEngine euj() => engine;
    internal static ScriptEngine jrk() => engine;
    internal static ScriptEngine see() => engine;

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
    internal static Stream GetCodeStream() => null;
    internal static Stream GetMethodStream() => null;
    internal static Stream GetPayload() => null;
    internal static Stream ins() => null;
    internal static Stream fot() => null;
    internal static Stream ktw() => null;
    internal static Stream euk() => null;
    internal static Stream jrl() => null;
    internal static Stream sef() => null;

    // Cursor files: the same application resources that EmbeddedResourceLoader opens.
    internal static Stream OpenFile(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream OpenResourceStream(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream jrj(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream GetResourceStream(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream OpenStream(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream Load(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream ftf(string path) => EmbeddedResourceLoader.OpenStream(path);
    internal static Stream ffq(string path) => EmbeddedResourceLoader.OpenStream(path);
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
    internal object InvokeMethod(Stream code, string key, object[] args) => throw Hidden(key);
    internal object InvokeWithResult(Stream code, string key, object[] args) => throw Hidden(key);
    internal object InvokeFunction(Stream code, string key, object[] args) => throw Hidden(key);
    internal object RunFunction(Stream code, string key, object[] args) => throw Hidden(key);
    internal object Write(Stream code, string key, object[] args) => throw Hidden(key);
    internal object anj(Stream code, string key, object[] args) => throw Hidden(key);
    internal object cwx(Stream code, string key, object[] args) => throw Hidden(key);
    internal object ebk(Stream code, string key, object[] args) => throw Hidden(key);
    internal object edn(Stream code, string key, object[] args) => throw Hidden(key);
    internal object egl(Stream code, string key, object[] args) => throw Hidden(key);
    internal object eiv(Stream code, string key, object[] args) => throw Hidden(key);
    internal object pzd(Stream code, string key, object[] args) => throw Hidden(key);
    internal object Invoke(Stream code, string key, object[] args, object a = null, object b = null) => throw Hidden(key);
    internal object Run(Stream code, string key, object[] args, object a = null, object b = null) => throw Hidden(key);
    internal object ioj(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);
    internal object loi(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);
    internal object lwc(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);
    internal object hac(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);
    internal object ckv(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);
    internal object dwa(Stream code, string key, object[] args, object a, object b) => throw Hidden(key);

    private static NotSupportedException Hidden(string key)
    {
        return new NotSupportedException("The hidden method body \"" + key + "\" is not part of this source.");
    }

    /// <summary>
    /// The kinds that DecoderKind (ActorCollection.cs) tells its data items apart by.
    /// </summary>
    internal enum BindingTarget
    {
        Generic,
        Naturalis,
        Mixamo,
        iPi,
        StandardRigged,
    }
}
