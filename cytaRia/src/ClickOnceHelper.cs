/*
 * Reads ClickOnce activation arguments and builds per-user paths: the first argument becomes a
 * local file path when it is a file URI, and the app root and Start menu shortcut paths come from
 * special folders.
 */
#region ' Using '

using System;
using System.Linq;
using System.Text;
using System.IO;

#endregion

namespace cytaRia {
	public static class ClickOnceHelper {
		public static string[] GetArguments() {
			var args = AppDomain.CurrentDomain.SetupInformation.ActivationArguments;
			if (args == null || args.ActivationData == null) {
				// No activation data yields an empty array, so callers such as GetFileNameToOpen
				// can use FirstOrDefault without null checks.
				return new string[0];
			}
			else {
				return args.ActivationData;
			}
		}

		public static string GetFileNameToOpen() {
			string firstlink = GetArguments().FirstOrDefault();
			if (firstlink != null) {
				try {
					// A malformed or relative argument makes the Uri constructor throw; that is
					// swallowed and null returned, just as for non-file URIs.
					Uri uri = new Uri(firstlink);
					if (uri.IsFile) {
						return uri.LocalPath;
					}
				}
				catch (Exception) {
				}
			}
			return null;
		}

		public static string GetAppsRoot() {
			string sLocalAppData = Environment.GetFolderPath(
				  Environment.SpecialFolder.LocalApplicationData);


			string sAppRoot =
				(Environment.OSVersion.IsWindowsVistaOrHigher()) ?
				Path.Combine(sLocalAppData, "Apps\\2.0") :
				Path.Combine(Path.GetDirectoryName(sLocalAppData), "Apps\\2.0");
			return sAppRoot;
		}

		public static string GetAppShortcut(string publisherName, string appName) {
			StringBuilder sb = new StringBuilder();
			sb.Append(Environment.GetFolderPath(Environment.SpecialFolder.Programs));
			sb.Append('\\');
			sb.Append(publisherName);
			sb.Append('\\');
			sb.Append(appName);
			sb.Append(".appref-ms");

			string path = sb.ToString();
			if (!File.Exists(path)) {
				return null;
			}
			return path;
		}
	}
}
