/// <summary>
/// Holds the data describing one error: several text fields, a source, details, an inner options
/// record, and fatal and cancelled flags. Each member only reads or writes its own backing field,
/// with no validation and no link between fields, so fields can be set in any order and
/// combination. Unset text and reference fields read as null and flags read as false, so readers
/// must handle nulls. Message is exposed as a property; the other fields use Get/Set method pairs.
/// </summary>
internal sealed class ErrorReport
{
    private string _name;

    private ErrorSource _context;

    private string _message;

    private ErrorDetails _details;

    private bool _isFatal;

    private bool _isCancelled;

    private string _code;

    private string _helpLink;

    private string _suggestion;

    private OptionsRecord _innerError;

    public string GetName()
    {
        return _name;
    }

    public void SetName(string value)
    {
        _name = value;
    }

    public ErrorSource GetContext()
    {
        return _context;
    }

    public void SetContext(ErrorSource value)
    {
        _context = value;
    }

    public string Message
    {
        get { return _message; }
        set { _message = value; }
    }

    public ErrorDetails GetDetails()
    {
        return _details;
    }

    public void SetDetails(ErrorDetails value)
    {
        _details = value;
    }

    public bool GetIsFatal()
    {
        return _isFatal;
    }

    public void SetIsFatal(bool value)
    {
        _isFatal = value;
    }

    public bool GetIsCancelled()
    {
        return _isCancelled;
    }

    public void SetIsCancelled(bool value)
    {
        _isCancelled = value;
    }

    public string GetCode()
    {
        return _code;
    }

    public void SetCode(string value)
    {
        _code = value;
    }

    public string GetHelpLink()
    {
        return _helpLink;
    }

    public void SetHelpLink(string value)
    {
        _helpLink = value;
    }

    public string GetSuggestion()
    {
        return _suggestion;
    }

    public void SetSuggestion(string value)
    {
        _suggestion = value;
    }

    public OptionsRecord GetInnerError()
    {
        return _innerError;
    }

    public void SetInnerError(OptionsRecord value)
    {
        _innerError = value;
    }
}
