/*
 * Maps a format key to a fresh object: CreatePrimary returns a new ResourceDescriptorBase and
 * CreateSecondary a new AnimationClipBase for the same key. Both tables are filled once in the
 * static constructor with the same five keys, so any key found in one is found in the other.
 */
using System;
using System.Collections.Generic;

internal static class ModelFactory
{
    private static readonly IReadOnlyDictionary<string, Func<ResourceDescriptorBase>> PrimaryFactories;
    private static readonly IReadOnlyDictionary<string, Func<AnimationClipBase>> SecondaryFactories;

    static ModelFactory()
    {
        var primary = new Dictionary<string, Func<ResourceDescriptorBase>>();
        // Dictionary.Add throws on a repeated key, so two equal keys would fail type
        // initialization and make the class unusable.
        primary.Add(ResourceStrings4.GetString(-194547167), () => new BvhExporter());
        primary.Add(ResourceStrings4.GetString(-194547140), () => new GenericExporter());
        primary.Add(ResourceStrings4.GetString(-194547145), () => new ColladaExporter());
        primary.Add(ResourceStrings4.GetString(-194547134), () => new BoneExporter());
        primary.Add(ResourceStrings4.GetString(-194547107), () => new FrameExporter());
        PrimaryFactories = primary;

        var secondary = new Dictionary<string, Func<AnimationClipBase>>();
        secondary.Add(ResourceStrings4.GetString(-194547167), () => new EndorphinCharacterBuilder());
        secondary.Add(ResourceStrings4.GetString(-194547140), () => new SkinnedClipImporter());
        secondary.Add(ResourceStrings4.GetString(-194547145), () => new ColladaModelLoader());
        secondary.Add(ResourceStrings4.GetString(-194547134), () => new AnimationLoader());
        secondary.Add(ResourceStrings4.GetString(-194547107), () => new DmxModelImporter());
        SecondaryFactories = secondary;
    }

    public static ResourceDescriptorBase CreatePrimary(string format)
    {
        // The requested format is lowercased with the invariant culture before lookup, so only
        // lowercase stored keys can match. A null format throws NullReferenceException here rather
        // than the ArgumentException below.
        if (!PrimaryFactories.TryGetValue(format.ToLowerInvariant(), out var factory))
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194547096) + format);
        }
        return factory();
    }

    public static AnimationClipBase CreateSecondary(string format)
    {
        if (!SecondaryFactories.TryGetValue(format.ToLowerInvariant(), out var factory))
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194547096) + format);
        }
        return factory();
    }
}
