using System.Linq;
using cytaRia;
using evveTix.MotionCapture;

/// <summary>
/// The project file types and their groups, written from their callers. Each type's name and
/// extension were hidden strings whose ids no file holds; here each type is named by its own
/// member name and takes it as its extension. New headers are of kind PK_10; PK10 is the older
/// kind that only the legacy reader sets. The pose project is the default type: it has no sub
/// kind, so it matches every project of its kind and stands last in AllProjectTypes.
/// </summary>
internal sealed class ProjectFileTypes2 : FileTypesGroupOfT<ProjectFileType>
{
    public static readonly ProjectFileType CalibrationProject = new ProjectFileType(nameof(CalibrationProject), "." + nameof(CalibrationProject), ProjectKind.PK_10, ProjectSubKind.Calibration);

    public static readonly ProjectFileType ActionProject = new ProjectFileType(nameof(ActionProject), "." + nameof(ActionProject), ProjectKind.PK_10, ProjectSubKind.Action);

    public static readonly ProjectFileType ActionProjectLegacy = new ProjectFileType(nameof(ActionProjectLegacy), "." + nameof(ActionProjectLegacy), ProjectKind.PK10, ProjectSubKind.Action);

    public static readonly ProjectFileType PoseProject = new ProjectFileType(nameof(PoseProject), "." + nameof(PoseProject), ProjectKind.PK_10, null, true);

    /// <summary>
    /// Declared after its members, which static fields need to be set first.
    /// </summary>
    public static readonly ProjectFileTypes2 CalibrationProjectTypes = new ProjectFileTypes2(nameof(CalibrationProjectTypes), CalibrationProject);

    public static readonly ProjectFileTypes2 ActionProjectTypes = new ProjectFileTypes2(nameof(ActionProjectTypes), ActionProject, ActionProjectLegacy);

    public static readonly ProjectFileTypes2 AllProjectTypes = new ProjectFileTypes2(nameof(AllProjectTypes), CalibrationProject, ActionProject, ActionProjectLegacy, PoseProject);

    private ProjectFileTypes2(string name, params ProjectFileType[] fileTypes) : base(name, fileTypes)
    {
    }

    /// <summary>
    /// The first project type that matches the kind and sub kind, or null.
    /// </summary>
    public static ProjectFileType FindProjectType(ProjectKind kind, ProjectSubKind subKind)
    {
        return AllProjectTypes.FirstOrDefault(type => type.Matches(kind, subKind));
    }
}
