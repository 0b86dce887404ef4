/// <summary>
/// Holds five mutable settings for one option entry: a ready flag, a title, a description, a path
/// and a visibility flag. Each has a plain getter and setter with no checks, so strings start null
/// and flags start false.
/// </summary>
internal sealed class OptionsRecord
{
	private bool _isReady;

	private string _title;

	private string _description;

	private string _path;

	private bool _isVisible;

	public bool GetIsReady()
	{
		return _isReady;
	}

	public void SetIsReady(bool value)
	{
		_isReady = value;
	}

	public string GetTitle()
	{
		return _title;
	}

	public void SetTitle(string value)
	{
		_title = value;
	}

	public string GetDescription()
	{
		return _description;
	}

	public void SetDescription(string value)
	{
		_description = value;
	}

	public string GetPath()
	{
		return _path;
	}

	public void SetPath(string value)
	{
		_path = value;
	}

	public bool GetIsVisible()
	{
		return _isVisible;
	}

	public void SetIsVisible(bool value)
	{
		_isVisible = value;
	}
}
