/*
 * Two gender values, Male as zero and Female as one.
 */
namespace evveTix.CharacterAnimation;

public enum Gender
{
    Male = 0,
    Female = 1,
}
