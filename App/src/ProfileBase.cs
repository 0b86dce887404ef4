/*
 * Base for retargeting profiles that drive a character from a target skeleton loaded from disk.
 * The skeleton file is picked by kind and read from a fixed subfolder next to the assembly holding
 * MetaHumanProfile. The bone map passed to the base constructor is always the one built by
 * UnrealEngine4Profile for the character.
 */
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;
using SharpDX.Toolkit.Graphics;
using System;
using System.IO;

public abstract class ProfileBase : MotionRetargeter
{
	public enum SkeletonKind
	{
		Standard,
		Alternate
	}

	protected ProfileBase(Character3D character, GraphicsDevice device, SkeletonKind kind)
		: base(character, LoadSkeleton(device, kind), UnrealEngine4Profile.BuildUnrealBoneMap(character))
	{
		XmlNamespace = ResourceStrings4.GetString(-194547177);
	}

	private static Skeleton LoadSkeleton(GraphicsDevice device, SkeletonKind kind)
	{
		// CodeBase is a URI, so it is turned into a local path before taking its directory.
		string directory = new Uri(typeof(MetaHumanProfile).Assembly.CodeBase).LocalPath;
		directory = Path.GetDirectoryName(directory);
		string fileName = kind == SkeletonKind.Standard ? ResourceStrings4.GetString(-194533211) : ResourceStrings4.GetString(-194533231);
		// The path is the assembly directory, then two nested subfolders, then the chosen file
		// name.
		string path = Path.Combine(directory, Path.Combine(ResourceStrings4.GetString(-194538173), ResourceStrings4.GetString(-194538157)), fileName);
		SkinnedClipImporter importer = new SkinnedClipImporter();
		// Load must run before GetRig, which returns the rig from the loaded file.
		importer.Load(path, device);
		return importer.GetRig();
	}
}
