using System.Collections.Generic;

public interface IMetadataSource
{
    string GetName();
    string GetDescription();
    IEnumerable<KeyValuePair<string, string>> GetEntries();
}
