/*
 * Window that acts as an item source: its name and its duplicate come from calls dispatched
 * through ResourceLoader's invoker with the window as argument, it reports default item info,
 * treats Start as a no-op and always reports itself running.
 */
using System;

namespace App.Views
{
	internal sealed partial class MotionEditorWindow : HelpPanel, IItemSource
	{
		private readonly int optionIndex;

		private EventHandler finished;

		IRootContent IItemSource.GetItemInfo()
		{
			return default(IRootContent);
		}

		string IItemSource.GetItemName()
		{
			return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "B=,+VYd(KH", new object[] { this });
		}

		void IItemSource.Start()
		{
		}

		IItemSource IItemSource.Duplicate()
		{
			return (IItemSource)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "YdCjJYd(KF", new object[] { this });
		}

		bool IItemSource.IsRunning()
		{
			return true;
		}

		void IItemSource.AddFinished(EventHandler handler)
		{
			// Combine appends, so a handler added twice runs twice, and Remove drops only its last
			// occurrence.
			finished = (EventHandler)Delegate.Combine(finished, handler);
		}

		void IItemSource.RemoveFinished(EventHandler handler)
		{
			finished = (EventHandler)Delegate.Remove(finished, handler);
		}

		public MotionEditorWindow(int optionIndex)
		{
			this.optionIndex = optionIndex;
			InitializeComponent();
		}
	}
}
