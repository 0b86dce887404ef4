/*
 * Holds a visibility flag and a title and raises PropertyChanged after each setter stores its
 * value, so bound views can refresh.
 */
using System.ComponentModel;

internal sealed class ViewItem : INotifyPropertyChanged
{
	private bool m_isVisible;
	private string m_title;

	public ViewItem(bool isVisible, string title)
	{
		IsVisible = isVisible;
		Title = title;
	}

	public bool IsVisible
	{
		get
		{
			return m_isVisible;
		}
		set
		{
			m_isVisible = value;
			// Raised on every assignment, even when the value is unchanged; the property name
			// comes from a resource lookup.
			OnPropertyChanged(ResourceStrings4.GetString(-194589266));
		}
	}

	public string Title
	{
		get
		{
			return m_title;
		}
		set
		{
			m_title = value;
            OnPropertyChanged(ResourceStrings4.GetString(-194528070));
        }
	}

	public event PropertyChangedEventHandler PropertyChanged;

	private void OnPropertyChanged(string propertyName)
	{
		// Copying the delegate to a local keeps the null check and the call on the same handler
		// list.
		PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
		if (propertyChanged != null)
		{
			PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
			propertyChanged(this, e);
		}
	}
}
