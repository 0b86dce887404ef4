/*
 * Decides whether a discovered slave can be used by comparing its APIVersion with
 * RecLinkProtocol.LIVE_CAPTURE_M_PROTOCOL and, in one overload, its VideoMode with a requested
 * mode; IsCompatible is true only when both checks pass.
 */
namespace cymeRo.Communication.Realtime.AdvertisingAndDiscovery
{
    using cymeRo.Model;
    internal sealed class SlaveCompatibility
    {
        private readonly bool hasCompatibleVersion;
        private readonly bool hasCompatibleVideoMode;

        private SlaveCompatibility(bool hasCompatibleVersion, bool hasCompatibleVideoMode)
        {
            this.hasCompatibleVersion = hasCompatibleVersion;
            this.hasCompatibleVideoMode = hasCompatibleVideoMode;
        }

        public static SlaveCompatibility Check(SlaveInfo slave)
        {
            // Without a requested mode, the video check is set to true, so only the API version
            // decides IsCompatible.
            return new SlaveCompatibility(slave.APIVersion == RecLinkProtocol.LIVE_CAPTURE_M_PROTOCOL, true);
        }

        public static SlaveCompatibility Check(string videoMode, SlaveInfo slave)
        {
            bool hasCompatibleVersion = slave.APIVersion == RecLinkProtocol.LIVE_CAPTURE_M_PROTOCOL;
            // Calls Equals on slave.VideoMode, so slave and its VideoMode must not be null.
            bool hasCompatibleVideoMode = slave.VideoMode.Equals(videoMode);
            return new SlaveCompatibility(hasCompatibleVersion, hasCompatibleVideoMode);
        }

        public bool HasCompatibleVersion
        {
            get { return hasCompatibleVersion; }
        }

        public bool HasCompatibleVideoMode
        {
            get { return hasCompatibleVideoMode; }
        }

        public bool IsCompatible
        {
            get { return HasCompatibleVersion && HasCompatibleVideoMode; }
        }
    }
}
