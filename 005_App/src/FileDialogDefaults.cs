using cytaRia;
using evveTix.ModelData;

/// <summary>
/// ////////////////////////////////////////
/// Some  constants
/// //////////////////////////////////////
/// </summary>
public static class FileDialogDefaults
{ 

    public static readonly FileType avi = new FileType("Video (*.avi)", ".avi");
    public static readonly FileType ipimocap = new FileType("iPiMocap Animation (*.ipimocap)", ".ipimocap");

    /// <summary>
    /// The group covers exactly the two types listed. A type not added to this array is not part of
    /// it.
    /// </summary>
    public static readonly FileTypesGroup VideoFiles = new FileTypesGroup("Recorded video", new FileType[] { avi, ipimocap });
}
