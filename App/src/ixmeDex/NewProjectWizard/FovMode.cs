/*
 * Field-of-view choice: none, manual, or two presets valued 11 and 12.
 */
namespace ixmeDex.NewProjectWizard;

public enum FovMode
{
    None = 0,
    Manual = 1,
    PsEyeWide = 11,
    PsEyeNarrow = 12,
}
