using System;
using System.IO;
namespace App.Views
{
	internal sealed partial class MessageHelpPanel : HelpPanel, IItemSource
	{
		private readonly int index;

		public MessageHelpPanel()
		{
			InitializeComponent();
		}

		internal MessageHelpPanel(string _text, int _index) : this()
		{
			index = _index;
			MessageText.Text = _text;
		}

		IRootContent IItemSource.GetItemInfo()
		{
			return default(IRootContent);
		}

		string IItemSource.GetItemName()
		{
			return ResourceStrings4.GetString(-194552319);
		}

		void IItemSource.Start()
		{
			ScriptEngine engine = ResourceLoader.GetInvoker();
			Stream script = ResourceLoader.GetResourceStream();
			engine.Execute(script, "VR3e@Yd(K\"", new object[] { this });
		}

		IItemSource IItemSource.Duplicate()
		{
			return (IItemSource)ResourceLoader.GetInvoker().Evaluate(ResourceLoader.GetResourceStream(), "", new object[] { this });
		}

		bool IItemSource.IsRunning()
		{
			return true;
		}

		void IItemSource.AddFinished(EventHandler handler)
		{
		}

		void IItemSource.RemoveFinished(EventHandler handler)
		{
		}
	}
}
