/*
 * Backs a streaming toggle button and a settings button for a MotionCaptureSession. IsStreaming,
 * the button label, image and UDP port are read straight from the session, and a missing session
 * reads as not streaming with port 0. The view model listens to the session's property changes and
 * re-raises its own notifications and command state when the streaming flag or port changes. The
 * settings command is enabled only while not streaming and raises an event that subscribers
 * handle.
 */
using cytaRia;
using System;
using System.Windows.Input;
using zensaNix;

/// <summary>
/// アニメーション ストリーミングの開始・停止と設定表示を扱うビュー モデル。
/// </summary>
sealed class StreamingViewModel:ViewModelBase
{
	readonly MotionCaptureSession _session;
	EventHandler _settingsRequested;
	readonly DelegateCommand _toggleStreamingCommand;
	readonly DelegateCommand _showSettingsCommand;

	public StreamingViewModel(MotionCaptureSession 構成)
	{
		this._session=構成;

		this._toggleStreamingCommand=new DelegateCommand(this.ToggleStreamingCommand_Execute,this.ToggleStreamingCommand_CanExecute);
		this._showSettingsCommand=new DelegateCommand(this.ShowSettingsCommand_Execute,this.ShowSettingsCommand_CanExecute);

		if(構成!=null)
		{
			// Both subscriptions are made only when a session exists; with none, the commands
			// still exist but act on nothing.
			構成.AddProjectChanged(this.ConfigProperty_PropertyChanged);
			構成.PropertyChanged+=this.Configuration_PropertyChanged;
		}
	}

	public bool IsStreaming
	{
		get
		{
			return this._session!=null&&this._session.IsStreamingAnimation;
		}
	}
	public string ButtonLabel
	{
		get
		{
			return this.IsStreaming?LocalizedStrings2.LocalizedText5():LocalizedStrings2.LocalizedText4();
		}
	}
	public string ButtonImageResource
	{
		get
		{
			return this.IsStreaming?ResourceStrings4.GetString(-194590137):ResourceStrings4.GetString(-194590186);
		}
	}
	public int UdpPort
	{
		get
		{
			return this._session!=null ? this._session.AnimationStreamingUdpPort : 0;
		}
		set
		{
			// Without a session the new port is ignored.
			if(this._session!=null)
			{
				this._session.AnimationStreamingUdpPort=value;
			}
		}
	}

	/// <summary>
	/// Lock-free subscribe: the combined delegate is stored only if the field still holds the value
	/// it was built from; otherwise the loop retries with the newer value, so concurrent adds are
	/// not lost.
	/// </summary>
	public void AddRequested(EventHandler ハンドラ)
	{
		EventHandler 試行比較値=this._settingsRequested;
		EventHandler 試行変更値;
		do
		{
			試行変更値=試行比較値;
			var 演算結果=(EventHandler)Delegate.Combine(試行変更値, ハンドラ);
			試行比較値=System.Threading.Interlocked.CompareExchange(ref this._settingsRequested, 演算結果, 試行変更値);
		}while(試行比較値!=試行変更値);
	}
	/// <summary>
	/// Same retry loop as AddRequested, using Delegate.Remove; removing a handler that was never
	/// added leaves the list unchanged.
	/// </summary>
	public void RemoveRequested(EventHandler ハンドラ)
	{
		EventHandler 試行比較値=this._settingsRequested;
		EventHandler 試行変更値;
		do
		{
			試行変更値=試行比較値;
			var 演算結果=(EventHandler)Delegate.Remove(試行変更値, ハンドラ);
			試行比較値=System.Threading.Interlocked.CompareExchange(ref this._settingsRequested, 演算結果, 試行変更値);
		}while(試行比較値!=試行変更値);
	}
	public ICommand ToggleStreamingCommand
	{
		get
		{
			return this._toggleStreamingCommand;
		}
	}
	public ICommand ShowSettingsCommand
	{
		get
		{
			return this._showSettingsCommand;
		}
	}

	void ToggleStreamingCommand_Execute()
	{
		if(this.IsStreaming)
		{
			this.StopStreaming();
		}
		else
		{
			this.StartStreaming();
		}
	}
	bool ToggleStreamingCommand_CanExecute()
	{
		return true;
	}
	void ShowSettingsCommand_Execute()
	{
		// Copies the field first so a concurrent unsubscribe cannot turn it null between the check
		// and the call.
		var t=this._settingsRequested;
		if(t!=null)
		{
			t(this, EventArgs.Empty);
		}
	}

	void StartStreaming()
	{
		if(this._session!=null)
		{
			this._session.SetStreamingEnabled(false);
		}
	}
	void StopStreaming()
	{
		if(this._session!=null)
		{
			this._session.RefreshStreaming();
		}
	}

	void ConfigProperty_PropertyChanged(object sender, EventArgs e)
	{
		this._toggleStreamingCommand.InvalidateCanExecute();
	}
	void Configuration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if(this._session!=null)
		{
			// Only these two session properties are relayed; a streaming change refreshes the
			// three dependent properties and re-evaluates both commands, which re-enables or
			// disables settings.
			switch(e.PropertyName)
			{
			case "IsStreamingAnimation":
				OnPropertiesChanged(new[]{"ButtonLabel", "ButtonImageResource", "IsStreaming"});
				this._toggleStreamingCommand.InvalidateCanExecute();
				this._showSettingsCommand.InvalidateCanExecute();
				break;
			case "AnimationStreamingUdpPort":
				OnPropertyChanged("UdpPort");
				break;
			}
		}
	}

	bool ShowSettingsCommand_CanExecute()
	{
		// Settings can be opened only while not streaming.
		return !this.IsStreaming;
	}
}
