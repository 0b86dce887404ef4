internal interface IStateReport
{
    bool IsReady();
    bool IsBusy();
    int GetPriority();
    string GetLabel();
}
