/// <summary>
/// Holds seven export settings that are fixed when the object is built. The setters are private and
/// called only from the constructor, so callers can read the values but never change them. The flag
/// is optional and stays null when it is left out. Each getter returns the stored value as given,
/// with no checks on level, mode, size or label, so a null or empty label is kept unchanged.
/// </summary>
internal sealed class ExportOptions
{
    private int level;
    private bool enabled;
    private bool hidden;
    private bool? flag;
    private string label;
    private int mode;
    private int size;

    public ExportOptions(int level, bool enabled, bool hidden, string label, int mode, int size, bool? flag = null)
    {
        SetLevel(level);
        SetEnabled(enabled);
        SetHidden(hidden);
        SetLabel(label);
        SetMode(mode);
        SetSize(size);
        SetFlag(flag);
    }

    public int GetLevel()
    {
        return level;
    }

    private void SetLevel(int value)
    {
        level = value;
    }

    public bool GetEnabled()
    {
        return enabled;
    }

    private void SetEnabled(bool value)
    {
        enabled = value;
    }

    public bool GetHidden()
    {
        return hidden;
    }

    private void SetHidden(bool value)
    {
        hidden = value;
    }

    public bool? GetFlag()
    {
        return flag;
    }

    private void SetFlag(bool? value)
    {
        flag = value;
    }

    public string GetLabel()
    {
        return label;
    }

    private void SetLabel(string value)
    {
        label = value;
    }

    public int GetMode()
    {
        return mode;
    }

    private void SetMode(int value)
    {
        mode = value;
    }

    public int GetSize()
    {
        return size;
    }

    private void SetSize(int value)
    {
        size = value;
    }
}
