/// <summary>
/// Paired getters and setters for active, visible, locked and selected flags and a
/// CostFunctionKind.
/// </summary>
internal interface IToggleState
{
    bool IsActive();
    void SetActive(bool value);
    bool IsVisible();
    void SetVisible(bool value);
    bool IsLocked();
    void SetLocked(bool value);
    CostFunctionKind GetToggleValue();
    void SetToggleValue(CostFunctionKind value);
    bool IsSelected();
    void SetSelected(bool value);
}
