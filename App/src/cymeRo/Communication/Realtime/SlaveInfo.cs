/*
 * Carries what a slave advertises: its advertising id, host name, service endpoint, version and
 * video mode. The private readonly fields marked DataMember are what the data contract serializer
 * writes and reads, and the properties only expose them. Equality and hashing cover all five
 * fields.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace cymeRo.Communication.Realtime
{
    /// <summary>
    /// Information on a single slave that is contained in a multicast message.
    /// </summary>
    [DataContract]
    internal class SlaveInfo : IEquatable<SlaveInfo>
    {
        [DataMember]
        private readonly Guid advertisingId;
        [DataMember]
        private readonly String hostName;
        [DataMember]
        private readonly IPEndPoint serviceEndPoint;
        [DataMember]
        private readonly Version apiVersion;
        [DataMember]
        private readonly String videoMode;

        /// <summary>
        /// The recorderVersion argument is stored as apiVersion and is exposed as APIVersion.
        /// </summary>
        public SlaveInfo(Guid advertisingId, String hostName, IPEndPoint serviceEndPoint, Version recorderVersion, string videoMode)
        {
            this.advertisingId = advertisingId;
            this.hostName = hostName;
            this.serviceEndPoint = serviceEndPoint;
            this.apiVersion = recorderVersion;
            this.videoMode = videoMode;
        }

        public Guid AdvertisingId
        {
            get { return this.advertisingId; }
        }

        public String HostName
        {
            get { return String.IsNullOrEmpty(this.hostName) ? this.serviceEndPoint.Address.ToString() : this.hostName; }
        }

        public IPAddress IPAddress
        {
            get { return this.serviceEndPoint.Address; }
        }

        public IPEndPoint ServiceEndPoint
        {
            get { return this.serviceEndPoint; }
        }

        public Version APIVersion
        {
            get { return this.apiVersion; }
        }

        public string VideoMode
        {
            get { return this.videoMode; }
        }

        public override string ToString()
        {
            return String.Format(Localization.Resources.FormatSlaveInfoString, this.hostName, this.serviceEndPoint, this.apiVersion, this.videoMode);
        }

        #region IEquatable and Equals/GetHashCode overrides
        public bool Equals(SlaveInfo other)
        {
            if ((object)other == null)
            {
                return false;
            }
            // Compares the raw hostName field rather than the HostName fallback. So an empty name
            // and a name equal to the address text are not equal.
            return this.advertisingId.Equals(other.advertisingId) && this.hostName == other.hostName && this.serviceEndPoint.Equals(other.serviceEndPoint) && this.apiVersion.Equals(other.apiVersion)
                && this.videoMode == other.videoMode;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SlaveInfo);
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields as Equals, with a null hostName treated as an empty
            // string.
            return this.advertisingId.GetHashCode() ^ (hostName ?? String.Empty).GetHashCode() ^ this.serviceEndPoint.GetHashCode() ^ this.apiVersion.GetHashCode() ^ this.videoMode.GetHashCode();
        }
        #endregion

        #region == and != operators
        public static Boolean operator ==(SlaveInfo left, SlaveInfo right)
        {
            // Both null gives true; only left null gives false; otherwise Equals decides.
            return (object)left != null ? left.Equals(right) : (object)right == null;
        }

        public static Boolean operator !=(SlaveInfo left, SlaveInfo right)
        {
            return !(left == right);
        }
        #endregion
    }
}
