/*
 * Two enums: MeshGenerationMode gives four mesh generation modes fixed values 0 to 3, each with a
 * readable Description attribute. NumberWord pairs word names with the integers 1 to 6.
 */
namespace App.Mocap.Views
{
    public enum MeshGenerationMode
    {
        [System.ComponentModel.Description("Manual with less details")]
        ManualRough = 0,
        [System.ComponentModel.Description("Manual with more details")]
        ManualDetailed = 1,
        [System.ComponentModel.Description("Generated surface")]
        GeneratedSurface = 2,
        [System.ComponentModel.Description("Generated volume")]
        GeneratedVolume = 3
    };

    enum NumberWord
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
    }
}
