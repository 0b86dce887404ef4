/*
 * Holds the settings for one export: the format, one enabled flag per item, normals, axis flip,
 * scale, binary output, and the target directory and file name. ShowSaveDialog asks the user where
 * to write and fills in the directory and file name. CreateWriter then builds the writer for the
 * format, and it throws if no file name has been set yet. So the usual order is constructor, then
 * ShowSaveDialog, then CreateWriter. GetFileType maps each format to the file type that both the
 * dialogs and the writers use.
 */
using System;
using System.IO;
using System.Windows;

namespace App.Views
{
    public sealed class ExportJob
    {
        public enum ExportFormat { Material, Obj, Polygon, Part, Xyz, Points, PointCloud };

        public ExportJob.ExportFormat format;

        /// <summary>
        /// Holds one flag per item and has length itemCount. The constructor sets every flag to
        /// true, and SetItem changes single entries.
        /// </summary>
        private bool[] enabledItems;

        private bool writeNormals;

        private bool flipAxes;

        private double scale;

        private bool binaryFormat;

        private string fileName;

        private string directory;

        private int itemCount;

        /// <summary>
        /// Throws if scaleExponent is outside -4 to 5, inclusive. Directory and fileName may be
        /// left null and filled in later by ShowSaveDialog. With itemCount 0 the flag array is
        /// empty, and a negative itemCount makes the array allocation throw.
        /// </summary>
        public ExportJob(ExportJob.ExportFormat format, int itemCount, bool writeNormals, bool flipAxes, double scaleExponent, bool binaryFormat, string directory = null, string fileName = null)
        {
            this.format = format;
            this.itemCount = itemCount;
            this.SetEnabledItems(new bool[this.itemCount]);
            for (int i = 0; i < this.itemCount; i++)
            {
                this.GetEnabledItems()[i] = true;
            }
            this.SetWriteNormals(writeNormals);
            this.SetFlipAxes(flipAxes);
            // The range check runs after the flags are set, but the exception means no half-built
            // job is ever returned.
            if (scaleExponent < -4.0 || scaleExponent > 5.0)
            {
                throw new ApplicationException(LocalizedStrings3.GetResourceText2());
            }
            // The scale grows by a factor of 1.82 per exponent step. For example, an exponent of 0
            // gives 1.0, 1 gives 1.82, 2 gives 3.3124, and -1 gives about 0.549.
            this.SetScale(Math.Pow(1.82, scaleExponent));
            this.SetBinaryFormat(binaryFormat);
            this.SetDirectory(directory);
            this.SetFileName(fileName);
        }

        /// <summary>
        /// Returns the live array, so a caller writing into it changes this job's flags directly.
        /// </summary>
        public bool[] GetEnabledItems()
        {
            return this.enabledItems;
        }

        private void SetEnabledItems(bool[] value)
        {
            this.enabledItems = value;
        }

        public bool GetWriteNormals()
        {
            return this.writeNormals;
        }

        public void SetWriteNormals(bool value)
        {
            this.writeNormals = value;
        }

        public bool GetFlipAxes()
        {
            return this.flipAxes;
        }

        public void SetFlipAxes(bool value)
        {
            this.flipAxes = value;
        }

        public double GetScale()
        {
            return this.scale;
        }

        public void SetScale(double value)
        {
            this.scale = value;
        }

        public bool GetBinaryFormat()
        {
            return this.binaryFormat;
        }

        public void SetBinaryFormat(bool value)
        {
            this.binaryFormat = value;
        }

        public string GetFileName()
        {
            return this.fileName;
        }

        private void SetFileName(string value)
        {
            this.fileName = value;
        }

        public string GetDirectory()
        {
            return this.directory;
        }

        private void SetDirectory(string value)
        {
            this.directory = value;
        }

        /// <summary>
        /// Valid indices are 0 to itemCount - 1. For example, with itemCount 3, index 3 or -1
        /// throws.
        /// </summary>
        public void SetItem(int index, bool value)
        {
            if (index >= this.itemCount || index < 0)
            {
                throw new ApplicationException(ResourceStrings4.GetString(-194554258));
            }
            this.GetEnabledItems()[index] = value;
        }

        /// <summary>
        /// GetFileType runs before the switch, so a format with no file type throws there. Only the
        /// Material writer uses firstFrame: it gets a frame count of lastFrame - firstFrame + 1, so
        /// frames 10 to 19 give 10. The Obj writer gets only the directory and file name, and the
        /// rest get the file type, binary flag and lastFrame.
        /// </summary>
        public ISkeletonRenderer CreateWriter(int firstFrame, int lastFrame)
        {
            if (this.GetFileName() == null)
            {
                throw new ApplicationException(ResourceStrings4.GetString(-194554231));
            }
            cytaRia.FileType fileType = this.GetFileType();
            switch (this.format)
            {
                case ExportJob.ExportFormat.PointCloud:
                    return new PlyWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetBinaryFormat(), lastFrame);
                case ExportJob.ExportFormat.Polygon:
                    return new MeshFileWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetBinaryFormat(), lastFrame);
                case ExportJob.ExportFormat.Points:
                    return new VectorTextWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetBinaryFormat(), lastFrame);
                case ExportJob.ExportFormat.Xyz:
                    return new VectorSerializer(this.GetDirectory(), this.GetFileName(), fileType, this.GetBinaryFormat(), lastFrame);
                case ExportJob.ExportFormat.Part:
                    return new CompressedFrameWriter(this.GetDirectory(), this.GetFileName(), fileType, this.GetBinaryFormat(), lastFrame);
                case ExportJob.ExportFormat.Obj:
                    return new PoseCsvWriter(this.GetDirectory(), this.GetFileName());
                case ExportJob.ExportFormat.Material:
                    return new TemporaryPoseWriter(this.GetDirectory(), this.GetFileName(), lastFrame - firstFrame + 1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Binary output in a non-mesh format picks a folder. Every other case uses a save-file
        /// dialog. Returns true only when the user confirmed a destination.
        /// </summary>
        public bool ShowSaveDialog(Window owner, string baseName)
        {
            bool? flag = new bool?(false);
            cytaRia.FileType fileType = this.GetFileType();
            if (this.GetBinaryFormat())
            {
                if (!ExportJob.IsMeshFormat(this.format))
                {
                    System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                    try
                    {
                        folderBrowserDialog.Description = ResourceStrings4.GetString(-194554203);
                        folderBrowserDialog.ShowNewFolderButton = true;
                        flag = FolderDialogHelper.ShowFolderDialog(folderBrowserDialog, owner);
                        // Cancelling, or a null dialog result, returns false and leaves the
                        // directory and file name unchanged.
                        if (!flag.GetValueOrDefault())
                        {
                            return false;
                        }
                        this.SetDirectory(folderBrowserDialog.SelectedPath);
                        // In folder mode the file name is baseName plus the format's extension.
                        // For example, "take" becomes "take" followed by that extension.
                        this.SetFileName(baseName + fileType.Extension);
                        try
                        {
                            // If the chosen folder already holds files matching the pattern with
                            // this extension, the user is asked to confirm, and answering No
                            // returns false. Any exception while listing the folder or showing the
                            // message also returns false.
                            if (CollectionHelpers.HasElements<string>(Directory.GetFiles(this.GetDirectory(), ResourceStrings4.GetString(-194574538) + fileType.Extension)) && MessageBox.Show(owner, ResourceStrings4.GetString(-194554151) + fileType.Extension + ResourceStrings4.GetString(-194554119) + Environment.NewLine + ResourceStrings4.GetString(-194554122) + Environment.NewLine + ResourceStrings4.GetString(-194555604), fileType.Extension + ResourceStrings4.GetString(-194555573), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                                return false;
                        }
                        catch
                        {
                            return false;
                        }
                        return flag.GetValueOrDefault();
                    }
                    finally
                    {
                        // Disposing in finally releases the folder dialog on every return path
                        // inside the try.
                        folderBrowserDialog.Dispose();
                    }
                }
            }
            FileSaveDialogWrapper saveFileDialog = FileSaveDialogWrapper.Create(fileType, ResourceStrings4.GetString(-194555553));
            try
            {
                // The suggested name is baseName with a suffix appended, with the format's
                // extension applied.
                saveFileDialog.SetInitialDirectory(fileType.SetExtension(baseName + ResourceStrings4.GetString(-194555507)));
                flag = saveFileDialog.ShowDialog(owner);
                // The directory and file name are read from the dialog after ShowDialog whatever
                // its result. Only the return value tells whether the user confirmed.
                this.SetDirectory(Path.GetDirectoryName(saveFileDialog.GetFileName()));
                this.SetFileName(Path.GetFileName(saveFileDialog.GetFileName()));
            }
            finally
            {
                if (saveFileDialog != null)
                    saveFileDialog.Dispose();
            }
            return flag.GetValueOrDefault();
        }

        /// <summary>
        /// Material and Obj always go through the save-file dialog, even when binary output is set.
        /// </summary>
        public static bool IsMeshFormat(ExportJob.ExportFormat format)
        {
            return format == ExportJob.ExportFormat.Material || format == ExportJob.ExportFormat.Obj;
        }

        /// <summary>
        /// Throws for any format value that has no case below.
        /// </summary>
        private cytaRia.FileType GetFileType()
        {
            switch (this.format)
            {
                default:
                    throw new ApplicationException(ResourceStrings4.GetString(-194555493));
                case ExportJob.ExportFormat.Material:
                    return FileTypes2.KnownFileTypeTwo;
                case ExportJob.ExportFormat.Obj:
                    return FileTypes2.KnownFileTypeEight;
                case ExportJob.ExportFormat.Polygon:
                    return FileTypes2.KnownFileTypeFour;
                case ExportJob.ExportFormat.Part:
                    return FileTypes2.KnownFileTypeSix;
                case ExportJob.ExportFormat.Xyz:
                    return FileTypes2.KnownFileTypeFive;
                case ExportJob.ExportFormat.Points:
                    return FileTypes2.KnownFileTypeSeven;
                case ExportJob.ExportFormat.PointCloud:
                    return FileTypes2.KnownFileTypeOne;
            }
        }
    }
}
