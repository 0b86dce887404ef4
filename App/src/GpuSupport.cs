/*
 * Locates an install directory with its library folder and sorts GPUs into tiers by matching
 * adapter names against model lists. TryFindInstallPath tries a directory taken from an
 * environment variable first, then a default under Program Files, using helpers that swallow
 * exceptions and return null or false. ClassifyGpu rejects integrated or unmatched adapters,
 * GetBestTier takes the highest tier across all adapters, and the extension methods map a tier to
 * its dedicated status and profile name. AddToPathVariable prepends a directory to an environment
 * variable unless it is already there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using evveTix.SharpDXIntegration;

internal static class GpuSupport
{
	public static readonly Version AppVersion = new Version(0, 8, 7);

	public static readonly Version LegacyVersion = new Version(0, 8, 2);

	/// <summary>
	/// Tier1 has no profile name, so GetProfileName returns null for it and for None.
	/// </summary>
	public static readonly string ProfileNameTier5 = ResourceStrings4.GetString(-194619569);

	public static readonly string ProfileNameTier4 = ResourceStrings4.GetString(-194619467);

	public static readonly string ProfileNameTier3 = ResourceStrings4.GetString(-194619867);

	public static readonly string ProfileNameTier2 = ResourceStrings4.GetString(-194619736);

	public static readonly string ProfileNameTier0 = ResourceStrings4.GetString(-194621157);

	/// <summary>
	/// ClassifyGpu checks the lists in the order Tier2, Tier3, Tier4, Tier5, so a name matching
	/// entries in two lists gets the lower tier.
	/// </summary>
	private static readonly string[] tier2Models = new string[]
	{
		ResourceStrings4.GetString(-194621076),
		ResourceStrings4.GetString(-194621061),
		ResourceStrings4.GetString(-194621046),
		ResourceStrings4.GetString(-194621031),
		ResourceStrings4.GetString(-194621016),
		ResourceStrings4.GetString(-194621017),
		ResourceStrings4.GetString(-194621002),
		ResourceStrings4.GetString(-194620987),
		ResourceStrings4.GetString(-194620972),
		ResourceStrings4.GetString(-194620957),
		ResourceStrings4.GetString(-194620942)
	};

	private static readonly string[] tier3Models = new string[]
	{
		ResourceStrings4.GetString(-194621438),
		ResourceStrings4.GetString(-194621423),
		ResourceStrings4.GetString(-194621408),
		ResourceStrings4.GetString(-194621377),
		ResourceStrings4.GetString(-194621362),
		ResourceStrings4.GetString(-194621347),
		ResourceStrings4.GetString(-194621331),
		ResourceStrings4.GetString(-194621316),
		ResourceStrings4.GetString(-194621300),
		ResourceStrings4.GetString(-194621284),
		ResourceStrings4.GetString(-194621268),
		ResourceStrings4.GetString(-194621252),
		ResourceStrings4.GetString(-194621236)
	};

	private static readonly string[] tier4Models = new string[]
	{
		ResourceStrings4.GetString(-194621220),
		ResourceStrings4.GetString(-194621205),
		ResourceStrings4.GetString(-194621190),
		ResourceStrings4.GetString(-194620663),
		ResourceStrings4.GetString(-194620648)
	};

	private static readonly string[] tier5Models = new string[]
	{
		ResourceStrings4.GetString(-194620649),
		ResourceStrings4.GetString(-194620634),
		ResourceStrings4.GetString(-194620619),
		ResourceStrings4.GetString(-194620604)
	};

	/// <summary>
	/// The environment-variable directory wins only if it has matching files and its parent passes
	/// IsInstallDirectory; otherwise the default install path is checked. If that directory had
	/// files but its parent failed, libraryPath keeps it and is returned alongside the default
	/// install path. Otherwise the library path is derived from the install path and must itself
	/// contain matching files.
	/// </summary>
	public static bool TryFindInstallPath(out string installPath, out string libraryPath)
	{
		libraryPath = Environment.GetEnvironmentVariable(ResourceStrings4.GetString(-194620589));
		if (GpuSupport.ContainsLibraries(libraryPath))
		{
			installPath = GpuSupport.GetParentPath(libraryPath);
			if (GpuSupport.IsInstallDirectory(installPath))
			{
				return true;
			}
		}
		else
		{
			libraryPath = null;
		}
		installPath = GpuSupport.GetDefaultInstallPath();
		return GpuSupport.IsInstallDirectory(installPath) && (!string.IsNullOrEmpty(libraryPath) || GpuSupport.ContainsLibraries(libraryPath = GpuSupport.GetLibraryPath(installPath)));
	}

	/// <summary>
	/// Directory.GetParent returns null for a root, so reading FullName throws and the catch yields
	/// null; null or invalid paths end the same way.
	/// </summary>
	private static string GetParentPath(string path)
	{
		string result;
		try
		{
			result = Directory.GetParent(path).FullName;
		}
		catch
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Falls back to a resource string when the Program Files folder comes back empty, and any
	/// exception yields null.
	/// </summary>
	private static string GetDefaultInstallPath()
	{
		string text;
		string result;
		try
		{
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			if (string.IsNullOrEmpty(folderPath))
			{
				text = ResourceStrings4.GetString(-194620552);
			}
			else
			{
				text = folderPath;
			}
			result = Path.Combine(text, ResourceStrings4.GetString(-194620529));
		}
		catch
		{
			result = null;
		}
		return result;
	}

	private static string GetLibraryPath(string installPath)
	{
		string result;
		try
		{
			result = Path.Combine(installPath, ResourceStrings4.GetString(-194620506));
		}
		catch
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Returns true only if the directory exists and holds at least one top-level file matching the
	/// resource search pattern. Null, empty or unreadable paths give false.
	/// </summary>
	private static bool ContainsLibraries(string path)
	{
		bool result;
		try
		{
			if (string.IsNullOrEmpty(path))
			{
				result = false;
			}
			else
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				if (!directoryInfo.Exists)
				{
					result = false;
				}
				else
				{
					result = CollectionHelpers.HasElements<FileInfo>(directoryInfo.GetFiles(ResourceStrings4.GetString(-194620493), SearchOption.TopDirectoryOnly));
				}
			}
		}
		catch
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// A directory counts only if it exists and contains the file named by a resource string.
	/// </summary>
	private static bool IsInstallDirectory(string path)
	{
		bool result;
		try
		{
			if (string.IsNullOrEmpty(path))
			{
				result = false;
			}
			else if (!new DirectoryInfo(path).Exists)
			{
				result = false;
			}
			else if (!new FileInfo(Path.Combine(path, ResourceStrings4.GetString(-194620455))).Exists)
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}
		catch
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// A non-blank value is prefixed with the resource string when its first character isn't ';',
	/// and the same string is appended to a search copy. This lets the case-insensitive search for
	/// path between two copies of it match the first or last entry too. The search copy is never
	/// stored: the new value is path followed by the prefixed value, or just path when the variable
	/// was blank.
	/// </summary>
	public static void AddToPathVariable(string path)
	{
		string text = Environment.GetEnvironmentVariable(ResourceStrings4.GetString(-194620436));
		if (string.IsNullOrWhiteSpace(text))
		{
			text = string.Empty;
		}
		else if (text[0] != ';')
		{
			text = ResourceStrings4.GetString(-194620441) + text;
		}
		string text2 = text + ResourceStrings4.GetString(-194620441);
		if (text2.IndexOf(ResourceStrings4.GetString(-194620441) + path + ResourceStrings4.GetString(-194620441), StringComparison.InvariantCultureIgnoreCase) >= 0)
		{
			return;
		}
		text = path + text;
		Environment.SetEnvironmentVariable(ResourceStrings4.GetString(-194620436), text);
	}

	/// <summary>
	/// Tier0, Tier1 and None are not dedicated.
	/// </summary>
	public static bool IsDedicatedTier(this GpuSupport.GpuTier tier)
	{
		if (tier != GpuSupport.GpuTier.Tier2 && tier != GpuSupport.GpuTier.Tier3 && tier != GpuSupport.GpuTier.Tier4)
		{
			return tier == GpuSupport.GpuTier.Tier5;
		}
		return true;
	}

	public static string GetProfileName(this GpuSupport.GpuTier tier)
	{
		if (tier == GpuSupport.GpuTier.Tier5)
		{
			return GpuSupport.ProfileNameTier5;
		}
		if (tier == GpuSupport.GpuTier.Tier4)
		{
			return GpuSupport.ProfileNameTier4;
		}
		if (tier == GpuSupport.GpuTier.Tier3)
		{
			return GpuSupport.ProfileNameTier3;
		}
		if (tier == GpuSupport.GpuTier.Tier2)
		{
			return GpuSupport.ProfileNameTier2;
		}
		if (tier == GpuSupport.GpuTier.Tier0)
		{
			return GpuSupport.ProfileNameTier0;
		}
		return null;
	}

	/// <summary>
	/// Null or integrated adapters, and names lacking the required resource substring, give None. A
	/// matching name that appears in no list gives Tier0, and Tier1 is never returned here.
	/// </summary>
	public static GpuSupport.GpuTier ClassifyGpu(GpuInfo gpu)
	{
		if (gpu == null || gpu.IsIntegrated)
		{
			return GpuSupport.GpuTier.None;
		}
		string name = gpu.Name;
		if (string.IsNullOrEmpty(name) || name.IndexOf(ResourceStrings4.GetString(-194620417), StringComparison.InvariantCultureIgnoreCase) < 0)
		{
			return GpuSupport.GpuTier.None;
		}
		if (GpuSupport.ContainsAny(name, GpuSupport.tier2Models))
		{
			return GpuSupport.GpuTier.Tier2;
		}
		if (GpuSupport.ContainsAny(name, GpuSupport.tier3Models))
		{
			return GpuSupport.GpuTier.Tier3;
		}
		if (GpuSupport.ContainsAny(name, GpuSupport.tier4Models))
		{
			return GpuSupport.GpuTier.Tier4;
		}
		if (GpuSupport.ContainsAny(name, GpuSupport.tier5Models))
		{
			return GpuSupport.GpuTier.Tier5;
		}
		return GpuSupport.GpuTier.Tier0;
	}

	private static bool ContainsAny(string text, string[] values)
	{
		foreach (string value in values)
		{
			if (text.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Tiers are compared by their integer values, so None (-1) ranks below Tier0. An empty
	/// sequence returns None instead of letting Max throw.
	/// </summary>
	public static GpuSupport.GpuTier GetBestTier(IEnumerable<GpuInfo> gpus)
	{
		if (!gpus.Any<GpuInfo>())
		{
			return GpuSupport.GpuTier.None;
		}
		return (GpuSupport.GpuTier)gpus.Max((GpuInfo gpu) => (int)GpuSupport.ClassifyGpu(gpu));
	}

	/// <summary>
	/// Requires an OS major version of 10 or higher, a 64-bit OS and a 64-bit process; a 32-bit
	/// process on 64-bit Windows gives false.
	/// </summary>
	public static bool Is64BitWindows10()
	{
		return Environment.OSVersion.Version.Major >= 10 && Environment.Is64BitOperatingSystem && Environment.Is64BitProcess;
	}

	public enum GpuTier
	{
		None = -1,
		Tier0 = 0,
		Tier1 = 1,
		Tier2 = 2,
		Tier3 = 3,
		Tier4 = 4,
		Tier5 = 5
	}
}
