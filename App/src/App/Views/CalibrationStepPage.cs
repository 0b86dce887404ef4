using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;

namespace App.Views
{
	public sealed class CalibrationStepPage : ContentBase, IHostedContent, IComponentConnector
	{
		private IHostedContent nextPage;

		private bool contentLoaded;

		private ActorEditorModel viewModel;

		public CalibrationStepPage()
		{
			this.InitializeComponent();
		}

		internal CalibrationStepPage(ActorEditorModel model) : this()
		{
			this.SetViewModel(model);
			base.DataContext = model;
		}

		internal ActorEditorModel GetViewModel()
		{
			return this.viewModel;
		}

		private void SetViewModel(ActorEditorModel model)
		{
			this.viewModel = model;
		}

		string IHostedContent.__n015354fe97a18c83360a298f()
		{
			return StringTable.pxg(1110999501);
		}

		bool IHostedContent.__n97cc54bf7b46dbf5db2e9f65()
		{
			return false;
		}

		void IHostedContent.__n9ab7ed1f5b14561b502bacc2(EventHandler handler)
		{
		}

		void IHostedContent.__nc6c49f9c547b4bce343ad5c4(EventHandler handler)
		{
		}

		void IHostedContent.__nbe09f361c25be0913bff77eb()
		{
		}

		IHostedContent IHostedContent.__ne4d4508e6812d7a2d632d141()
		{
			this.RunPageScript();
			return this.nextPage;
		}

		bool IHostedContent.__n2b81e47eba8416533a741b20()
		{
			return true;
		}

		void IHostedContent.__n3c12ee12bd11846a5b658019(EventHandler handler)
		{
		}

		void IHostedContent.__n4bdb2824e88b2317527df9c3(EventHandler handler)
		{
		}

		void IHostedContent.__n48fe55c6d2832e839afaff60()
		{
		}

		private void RunPageScript()
		{
			ResourceLocator.oam().hsx(ResourceLocator.oan(), ":fIGt#6tJ=", new object[]
			{
				this
			});
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.pxg(1110999458), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			this.contentLoaded = true;
		}
	}
}
