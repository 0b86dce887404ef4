/// <summary>
/// Describes a record by width, height, name, path, metadata pairs and description, holds a
/// settable command with change handlers, and accepts a result report.
/// </summary>
public interface IRecordSource
{
    int GetWidth();
    int GetHeight();
    string GetName();
    string GetPath();
    System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> GetMetadata();
    string GetDescription();
    Command GetCommand();
    void SetCommand(Command command);
    void AddChangedHandler(System.EventHandler handler);
    void RemoveChangedHandler(System.EventHandler handler);
    void ReportResult(IResultInfo result);
}
