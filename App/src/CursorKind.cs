/// <summary>
/// The mouse cursor a scene view shows (ISceneView.Attach).
/// </summary>
internal enum CursorKind
{
    Arrow,
    SizeAll,
    ScrollAll
}
