/*
 * View model holding one UDP port value; its setter stores it through the base class's
 * SetPropertyValue.
 */
using cytaRia;
using zensaNix;

internal sealed class NetworkSettingsViewModel : ViewModelBase
{
    private int mUdpPort;

    public int UdpPort
    {
        get => mUdpPort;
        set => SetPropertyValue<int>(value, ref mUdpPort, ResourceStrings4.GetString(-194590184));
    }
}
