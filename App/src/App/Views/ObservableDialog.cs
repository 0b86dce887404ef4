/*
 * WPF Window base that keeps a Changed handler list with thread-safe add and remove, plus caption
 * and busy-flag fields reached through accessors; setting those fields does not raise the event.
 */
using System;
using System.Windows;

namespace App.Views
{
	public class ObservableDialog : Window
	{
	    private EventHandler changed;
        private string caption;
	    private bool isBusy;
	    
	    public void AddChanged(EventHandler value)
	    {
	        EventHandler z1;
	        EventHandler z2 = changed;
	        
	        // Combines with a snapshot and publishes only if the field still holds that snapshot,
	        // otherwise retries with the newer value, so concurrent adds or removes are not lost.
	        do {
	            z1 = z2;
	            EventHandler z3 = (EventHandler) System.Delegate.Combine(z1, value);
	            z2 = System.Threading.Interlocked.CompareExchange(ref changed, z3, z1);
	        } while (z2 != z1);
	    }
	    
	    public void RemoveChanged(EventHandler value)
	    {
	        EventHandler z1;
	        EventHandler z2 = changed;
	        
	        do {
	            z1 = z2;
	            EventHandler z3 = (EventHandler) System.Delegate.Remove(z1, value);
	            z2 = System.Threading.Interlocked.CompareExchange(ref changed, z3, z1);
	        } while (z2 != z1);
	    }

	    protected virtual void OnChanged()
	    {
	        cytaRia.DelegateHelper.RaiseEvent(this,changed);
	    }
	    
	    
		internal string GetCaption()
		{
			return caption;
		}

		internal void SetCaption(string value)
		{
			caption = value;
		}

		internal bool GetIsBusy()
		{
			return isBusy;
		}

		internal void SetIsBusy(bool value)
		{
			isBusy = value;
		}
	}
}
