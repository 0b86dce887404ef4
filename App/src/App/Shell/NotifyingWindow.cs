/*
 * Window with a lock-free add/remove event and a plain settable state name; subclasses fire the
 * event through RaiseStateChanged.
 */
using System;
using System.Threading;
using System.Windows;
using cytaRia;
namespace App.Shell
{
public class NotifyingWindow : Window
{
	private EventHandler stateChanged;

	private string stateName;

	public void AddStateChanged(EventHandler handler)
	{
		EventHandler eventHandler = stateChanged;
		EventHandler comparand;
		// Retries until no other thread replaced the delegate between the read and the swap;
		// CompareExchange returns the value it found, so a mismatch means the combine must be
		// redone.
		do
		{
			comparand = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(comparand, handler);
			eventHandler = Interlocked.CompareExchange(ref stateChanged, value, comparand);
		}
		while (eventHandler != comparand);
	}

	public void RemoveStateChanged(EventHandler handler)
	{
		EventHandler eventHandler = stateChanged;
		EventHandler comparand;
		do
		{
			comparand = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(comparand, handler);
			eventHandler = Interlocked.CompareExchange(ref stateChanged, value, comparand);
		}
		while (eventHandler != comparand);
	}

	protected virtual void RaiseStateChanged()
	{
		DelegateHelper.RaiseEvent(this, stateChanged);
	}

	internal string GetStateName()
	{
		return stateName;
	}

	internal void SetStateName(string value)
	{
		stateName = value;
	}
}
}
