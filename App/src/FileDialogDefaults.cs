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

    /// <summary>
    /// The biomech profile type, written from its caller (BiomechEditor.IsFileNameOfProfile): no
    /// file holds its name or extension, so it is named by its member name and takes it as its
    /// extension.
    /// </summary>
    public static readonly FileType BiomechProfile = new FileType(nameof(BiomechProfile), "." + nameof(BiomechProfile));

    public static readonly FileTypesGroup AllBiomechProjects = new FileTypesGroup(nameof(AllBiomechProjects), new FileType[] { BiomechProfile });
}
