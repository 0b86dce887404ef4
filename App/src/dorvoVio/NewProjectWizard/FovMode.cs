/*
 * Field-of-view choices: none (0), manual, and two wide and narrow camera presets.
 */
namespace dorvoVio.NewProjectWizard
{
    public enum FovMode
    {
        None,
        Manual = 1,
        PsEyeWide = 11,
        PsEyeNarrow = 12,
    }
}
