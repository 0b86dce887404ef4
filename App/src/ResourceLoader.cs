// Stand-in for the original's loader of hidden method bodies, whose code lived in resources that
// this source does not hold. It runs no hidden code and decodes nothing: each call that would run
// a hidden body throws NotSupportedException naming the body's key. The files name the loader and
// the engine it hands out under several names; each name below stands for the same class.
global using ScriptLoader = ResourceLoader;
global using DynamicInvoker = ScriptEngine;
using System;
using System.IO;

internal static class ResourceLoader
{
    private static readonly ScriptEngine engine = new ScriptEngine();

    internal static ScriptEngine GetInvoker() => engine;
    internal static ScriptEngine ktv() => engine;

    // The resource that held the hidden bodies is not part of this source.
    internal static Stream GetResourceStream() => null;
    internal static Stream ktw() => null;
}

internal sealed class ScriptEngine
{
    internal object ejl(Stream code, string key, object[] args) => throw Hidden(key);
    internal object een(Stream code, string key, object[] args) => throw Hidden(key);
    internal object Execute(Stream code, string key, object[] args) => throw Hidden(key);
    internal object Evaluate(Stream code, string key, object[] args) => throw Hidden(key);
    internal object InvokeMethod(Stream code, string key, object[] args) => throw Hidden(key);
    internal object InvokeWithResult(Stream code, string key, object[] args) => throw Hidden(key);
    internal object Invoke(Stream code, string key, object[] args, object a = null, object b = null) => throw Hidden(key);
    internal object Run(Stream code, string key, object[] args, object a = null, object b = null) => throw Hidden(key);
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
