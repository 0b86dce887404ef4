/// <summary>
/// Opens storage with an error report, checks and deletes paths, validates strings and reports
/// connection state.
/// </summary>
internal interface IProjectStorage
{
    bool Open(ErrorReport report);
    bool Exists(string path);
    void Delete(string path);
    bool? Validate(string first, string second, string third, string[] firstList, string[] secondList);
    bool IsConnected();
}
