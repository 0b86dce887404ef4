using System.Windows;

/// <summary>
/// Exposes the trial banner state for binding; every setter is private, so the only way to change
/// the banner is UpdateTrialState, which raises the change notifications afterwards.
/// </summary>
public sealed class TrialBannerViewModel : System.ComponentModel.INotifyPropertyChanged
{
    Visibility? m_tabVisibility;
    Visibility? m_tabBodyVisibility;
    Visibility? m_BlockVisibility;
    Visibility? m_FreeTrialInfoVisibility;
    int m_FreeTrialDaysLeft;
    string m_BlockMessage;

    public TrialBannerViewModel()
    {
        // Everything starts collapsed so no banner part shows before a device has been seen.
        TabVisibility = TabBodyVisibility = BlockVisibility = Visibility.Collapsed;
        FreeTrialInfoVisibility = Visibility.Collapsed;
    }

    public Visibility TabVisibility
    {
        get { return m_tabVisibility.GetValueOrDefault(); }
        private set { m_tabVisibility = value; }
    }

    public Visibility TabBodyVisibility
    {
        get { return m_tabBodyVisibility.GetValueOrDefault(); }
        private set { m_tabBodyVisibility = value; }
    }

    public Visibility BlockVisibility
    {
        get { return m_BlockVisibility.GetValueOrDefault(); }
        private set { m_BlockVisibility = value; }
    }

    public Visibility FreeTrialInfoVisibility
    {
        get { return m_FreeTrialInfoVisibility.GetValueOrDefault(); }
        private set { m_FreeTrialInfoVisibility = value; }
    }

    public int FreeTrialDaysLeft
    {
        get { return m_FreeTrialDaysLeft; }
        private set { m_FreeTrialDaysLeft = value; }
    }

    public string BlockMessage
    {
        get { return m_BlockMessage; }
        private set { m_BlockMessage = value; }
    }

    internal void UpdateTrialState(IInputDevice device)
    {
        // The tabs follow the connection, while the tab body follows availability, so a device can
        // be connected with the body still hidden.
        TabVisibility = (device != null && device.IsConnected()) ? Visibility.Visible : Visibility.Collapsed;
        TabBodyVisibility = (device != null && device.IsAvailable()) ? Visibility.Visible : Visibility.Collapsed;
        var empty = device == null ? null : device.GetDeviceName();
        BlockMessage = empty;
        // A null or empty message hides the block area, so a null device always leaves it
        // collapsed.
        BlockVisibility = !string.IsNullOrEmpty(BlockMessage) ? Visibility.Visible : Visibility.Collapsed;
        // Days left are taken only for a trial device; any other category or a null device gives
        // 0, which hides the trial info.
        FreeTrialDaysLeft = device != null && device.GetInfo() == AssetCategory.Trial ? device.GetIndex() : 0;
        FreeTrialInfoVisibility = FreeTrialDaysLeft > 0 ? Visibility.Visible : Visibility.Collapsed;

        NotifyStateChanged();
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises one notification per call to UpdateTrialState for each of the six bound properties,
    /// after all values are set.
    /// </summary>
    void NotifyStateChanged()
    {
        cytaRia.DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194521244));
        cytaRia.DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194521208));
        cytaRia.DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194521200));
        cytaRia.DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194521178));
        cytaRia.DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194521148));
        cytaRia.DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194521108));
    }
}
