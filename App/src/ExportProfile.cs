using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// The target character of motion transfer: none, one of the built-in profiles (named by their
/// Description attribute), or a character file. The text form kept in the settings is the
/// profile's name or the file's path, and Parse reads it back.
/// </summary>
public sealed class ExportProfile
{
	private readonly string name;
	private readonly string fileName;
	private readonly Func<Character3D, GraphicsDevice, MotionRetargeter> factory;

	public static readonly ExportProfile None = new ExportProfile(string.Empty, null, null);

	public static readonly IReadOnlyList<ExportProfile> All = new[]
	{
		Predefined(typeof(UnrealEngine4Profile), (character, device) => new UnrealEngine4Profile(character)),
		Predefined(typeof(MotionBuilderExportProfile), (character, device) => new MotionBuilderExportProfile(character)),
		Predefined(typeof(iCloneProfile), (character, device) => new iCloneProfile(character)),
		Predefined(typeof(MetaHumanProfile), (character, device) => new MetaHumanProfile(character, device)),
	};

	private ExportProfile(string name, string fileName, Func<Character3D, GraphicsDevice, MotionRetargeter> factory)
	{
		this.name = name;
		this.fileName = fileName;
		this.factory = factory;
	}

	private static ExportProfile Predefined(Type profileType, Func<Character3D, GraphicsDevice, MotionRetargeter> factory)
	{
		var description = (DescriptionAttribute)Attribute.GetCustomAttribute(profileType, typeof(DescriptionAttribute));
		return new ExportProfile(description.Description, null, factory);
	}

	public string Name
	{
		get { return name; }
	}

	/// <summary>
	/// The character file's full path, or null for None and the built-in profiles.
	/// </summary>
	public string GetFileName()
	{
		return fileName;
	}

	public static ExportProfile FromFile(string path)
	{
		string fullPath = Path.GetFullPath(path);
		return new ExportProfile(Path.GetFileNameWithoutExtension(fullPath), fullPath, null);
	}

	public static ExportProfile Parse(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return None;
		}
		foreach (ExportProfile profile in All)
		{
			if (profile.Name == text)
			{
				return profile;
			}
		}
		return FromFile(text);
	}

	public override string ToString()
	{
		return fileName ?? name;
	}

	/// <summary>
	/// Builds the retargeter onto the given character; None gives null. A character file is read by
	/// loadClip when one is given (the session's loader), otherwise by the importer for its
	/// extension.
	/// </summary>
	internal MotionRetargeter CreateProfile(Character3D character, GraphicsDevice graphicsDevice, Func<string, AnimationClipBase> loadClip = null)
	{
		if (factory != null)
		{
			return factory(character, graphicsDevice);
		}
		if (fileName == null)
		{
			return null;
		}
		AnimationClipBase clip;
		if (loadClip != null)
		{
			clip = loadClip(fileName);
		}
		else
		{
			clip = ModelFactory.CreateSecondary(Path.GetExtension(fileName));
			clip.Load(fileName, graphicsDevice);
		}
		return clip.BuildClip(character);
	}

	public bool HasFilePath()
	{
		return fileName != null;
	}
}
