/*
 * Holds the settings for one export run and turns them into a file location and a writer. The
 * constructor fixes the format, the page count and a scale derived from an exponent. SaveToFile
 * then asks the user for a folder or a file path and stores the directory and file name.
 * CreateWriter needs that file name and picks a writer class by format. Both methods map the
 * format to a file type first, so a value outside the listed formats throws before any dialog
 * opens or any writer is made.
 */
namespace App.Views {
	using System;
	using System.IO;
	using System.Windows;
	using System.Windows.Forms;
	
	public sealed class ExportOptions {
		public ExportFormat Format;
		private int pageCount;
		/// <summary>
		/// One flag per page, all true after construction. The array length equals pageCount, and
		/// SetPageFlag checks indexes against it.
		/// </summary>
		private bool[] pageFlags;
		private bool enabled;
		private bool compressed;
		private double scale;
		private bool useFolderBrowser;
		private string fileName;
		private string directory;

		public ExportOptions(ExportFormat format, int pageCount, bool enabled, bool compressed, double scaleExponent, bool useFolderBrowser, string directory = null, string fileName=null) {
			this.Format = format;
			this.pageCount = pageCount;
			this.SetPageFlags(new bool[this.pageCount]);
			for (int i = 0; i < this.pageCount; i++)
			{
				this.GetPageFlags()[i] = true;
			}
			this.SetEnabled(enabled);
			this.SetCompressed(compressed);
			// The exponent must lie in [-4, 5]. The scale is 1.82 raised to it, so 0 gives 1.0, 1
			// gives 1.82, 2 gives about 3.31 and -1 about 0.55.
			if (scaleExponent < -4.0 || scaleExponent > 5.0) {
				throw new ApplicationException(MessageTexts.igl());
			}
			this.SetScale(Math.Pow(1.82, scaleExponent));
			this.SetUseFolderBrowser(useFolderBrowser);
			this.SetDirectory(directory);
			this.SetFileName(fileName);
		}

		public bool[] GetPageFlags() { return this.pageFlags; }
		private void SetPageFlags(bool[] value) { this.pageFlags = value; }

		public bool GetEnabled() { return this.enabled; }
		public void SetEnabled(bool value) { this.enabled = value; }

		public bool GetCompressed() { return this.compressed; }
		public void SetCompressed(bool value) { this.compressed = value; }

		public double GetScale() { return this.scale; }
		public void SetScale(double value) { this.scale = value; }

		public bool GetUseFolderBrowser() { return this.useFolderBrowser; }
		public void SetUseFolderBrowser(bool value) { this.useFolderBrowser = value; }

		public string GetFileName() { return this.fileName; }
		private void SetFileName(string value) { this.fileName = value; }

		public string GetDirectory() { return this.directory; }
		private void SetDirectory(string value) { this.directory = value; }

		/// <summary>
		/// Accepts indexes from 0 to pageCount - 1. With pageCount 3, index 3 throws.
		/// </summary>
		public void SetPageFlag(int index, bool value) {
			if (index < 0 || index >= this.pageCount) {
				throw new ApplicationException(StringTable.pxg(1111049251));
			}
			this.GetPageFlags()[index] = value;
		}

		public ExportWriter CreateWriter(int startFrame, int endFrame) {
			// A file name must already be set, by the constructor's fileName argument or by
			// SaveToFile.
			if (this.GetFileName() == null) {
				throw new ApplicationException(StringTable.pxg(1111049278));
			}
			cytaRia.FileType fileType = this.GetFileType();
			switch (this.Format)
			{
				case ExportFormat.PointCloud:
					return new PcdWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetUseFolderBrowser(), endFrame);
				case ExportFormat.Polygon:
					return new PlyWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetUseFolderBrowser(), endFrame);
				case ExportFormat.Points:
					return new PtsWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetUseFolderBrowser(), endFrame);
				case ExportFormat.Coordinates:
					return new XyzWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetUseFolderBrowser(), endFrame);
				case ExportFormat.Particle:
					return new PrtWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetUseFolderBrowser(), endFrame);
				case ExportFormat.Obj:
					return new ObjWriter(this.GetDirectory(), this.GetFileName());
				case ExportFormat.Material:
					// The Material writer gets an inclusive frame count, so frames 10 to 19 give
					// 10. The other file-type writers receive only endFrame, and Obj gets neither
					// value.
					return new MatWriter(this.GetDirectory(), this.GetFileName(), endFrame - startFrame + 1);
			}
			return null;
		}

		public bool SaveToFile(Window owner, string baseName) {
			bool result = false;
			bool? dialogResult = new bool?(false);
			cytaRia.FileType fileType = this.GetFileType();
			// The folder route is taken only when the option is on and the format is neither
			// Material nor Obj. Those two always use the file dialog.
			if (this.GetUseFolderBrowser() && !RequiresFileName(this.Format)) {
				using (var folderDialog = new FolderBrowserDialog()) {
					folderDialog.Description = StringTable.pxg(1111050218);
					folderDialog.ShowNewFolderButton = true;
					dialogResult = DialogRunner.ott(folderDialog, owner);
					if (dialogResult == null || !dialogResult.Value) {
						return result;
					}
					// The directory and file name are stored before the overwrite check, so they
					// stay changed if the user then answers No.
					this.SetDirectory(folderDialog.SelectedPath);
					this.SetFileName(baseName + fileType.Extension);
					try {
						// Lists the files in the chosen folder that match a pattern ending in the
						// type's extension. When iyf returns true for that list, the user must
						// confirm, and No returns false. Any exception from the listing or the
						// prompt also returns false.
						if (CollectionHelpers.iyf<string>(Directory.GetFiles(this.GetDirectory(), StringTable.pxg(1111032744) + fileType.Extension))) {
							MessageBoxResult answer = System.Windows.MessageBox.Show(owner, StringTable.pxg(1111050190) + fileType.Extension + StringTable.pxg(1111050158) + Environment.NewLine + StringTable.pxg(1111050171) + Environment.NewLine + StringTable.pxg(1111050081), fileType.Extension + StringTable.pxg(1111050048), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
							if (answer == MessageBoxResult.No) {
								return result;
							}
						}
					}
					catch {
						return result;
					}
				}
			}
			else {
				ExportDialog dialog = ExportDialog.kph(fileType, StringTable.pxg(1111050068));
				try {
					dialog.kpj(fileType.SetExtension(baseName + StringTable.pxg(1111049986)));
					dialogResult = dialog.kpu(owner);
					// The path is read after the dialog closes, whatever its result, so the stored
					// location can change even when false is returned.
					this.SetDirectory(Path.GetDirectoryName(dialog.kpi()));
					this.SetFileName(Path.GetFileName(dialog.kpi()));
				}
				finally {
					if (dialog != null) {
						dialog.Dispose();
					}
				}
			}
			// Returns true only when the dialog result has a value and that value is true. A null
			// or false result returns false.
			if (dialogResult.GetValueOrDefault()) {
				return dialogResult != null;
			}
			return false;
		}

		/// <summary>
		/// Material and Obj need a full file name from the save dialog rather than a folder.
		/// </summary>
		public static bool RequiresFileName(ExportFormat format) {
			return format == ExportFormat.Material || format == ExportFormat.Obj;
		}

		private cytaRia.FileType GetFileType() {
			switch (this.Format)
			{
				case ExportFormat.PointCloud:
					return FileTypes.mxf;
				case ExportFormat.Particle:
					return FileTypes.mxk;
				case ExportFormat.Points:
					return FileTypes.mxl;
				case ExportFormat.Coordinates:
					return FileTypes.mxj;
				case ExportFormat.Polygon:
					return FileTypes.mxi;
				case ExportFormat.Obj:
					return FileTypes.mxm;
				case ExportFormat.Material:
					return FileTypes.mxg;
			}
			// Reached only for a value outside the seven listed formats.
			throw new ApplicationException(StringTable.pxg(1111050000));
		}

		public enum ExportFormat {
			Material,
			Obj,
			Polygon,
			Particle,
			Coordinates,
			Points,
			PointCloud
		}
	}
}
