/*
 * Declares two enums: a six-step speed level whose member values match their names, and four
 * remeshing methods, two manual and two generated, each with a Description text.
 */
namespace ActorWardrobe {
    internal enum SpeedLevel {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
    }

    public enum RemeshMethod {
        [System.ComponentModel.Description("Manual with less details")]
        ManualRough = 0,
        
        [System.ComponentModel.Description("Manual with more details")]
        ManualDetailed,
        
        [System.ComponentModel.Description("Generated surface")]
        GeneratedSurface,
        
        [System.ComponentModel.Description("Generated volume")]
        GeneratedVolume,
    }
}
