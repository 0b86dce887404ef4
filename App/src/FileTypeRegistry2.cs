using cytaRia;

public static class FileTypeRegistry2
{
  public static readonly FileType PrimaryFileType = new FileType("FBX file", ".fbx");
  public static readonly FileType SecondaryFileType = new FileType("BVH file", ".bvh");

  public static readonly FileTypesGroup AllFileTypes = new FileTypesGroup(
    "FBX or BVH file", PrimaryFileType, SecondaryFileType);
}
