/*
 * Carries the advertised description of a live source: its identity, service endpoint, camera
 * setup, API version and place in a parent/child hierarchy. It is an immutable value serialized
 * through the data contract on its private fields. The hierarchy is expressed in one direction
 * only. A parent reports just a child count, while each child names its parent's advertising id
 * and an optional order among siblings; IsParentOf joins the two. Equality and hashing compare
 * field values rather than references, so separately received copies with the same contents
 * compare equal.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace cymeRo.Communication.Realtime
{
  
  /// <summary>
  /// The data contract serializer writes and reads the private readonly fields directly, so
  /// renaming a field changes the serialized form.
  /// </summary>
  [DataContract]
  public class LiveSourceInfo : INetworkInfo, IEquatable<LiveSourceInfo>
  {
    [DataMember]
    private readonly Guid   advertisingId;
    [DataMember]
    private readonly string hostName;
    [DataMember]
    private readonly IPEndPoint serviceEndPoint;
    [DataMember]
    private readonly int        cameraCount;
    [DataMember]
    private readonly int        cameraResolutionWidth;
    [DataMember]
    private readonly int        cameraResolutionHeight;
    [DataMember]
    private readonly bool       isPortrait;
    [DataMember]
    private readonly int        childrenCount;
    [DataMember]
    private readonly Guid?      parentAdvertisingId;
    [DataMember]
    private readonly int?       orderIndexAmongSiblings;
    [DataMember]
    private readonly Version    apiVersion;

    public LiveSourceInfo(Guid advertisingId, string hostName, IPEndPoint serviceEndPoint, int cameraCount, int cameraResolutionWidth, int cameraResolutionHeight, bool isPortrait, int childrenCount, Guid? parentAdvertisingId, int? orderIndexAmongSiblings, Version apiVersion)
    {
      this.advertisingId             = advertisingId;
      this.hostName                  = hostName;
      this.serviceEndPoint           = serviceEndPoint;
      this.cameraCount               = cameraCount;
      this.cameraResolutionWidth     = cameraResolutionWidth;
      this.cameraResolutionHeight    = cameraResolutionHeight;
      this.isPortrait                = isPortrait;
      this.childrenCount             = childrenCount;
      this.parentAdvertisingId       = parentAdvertisingId;
      this.orderIndexAmongSiblings   = orderIndexAmongSiblings;
      this.apiVersion                = apiVersion;
    }

    public Guid AdvertisingId               { get { return this.advertisingId; } }
    public string HostName                  { get { return string.IsNullOrEmpty(this.hostName) ? this.serviceEndPoint.Address.ToString() : this.hostName; } }
    public IPAddress IPAddress              { get { return this.serviceEndPoint.Address; } }
    public IPEndPoint ServiceEndPoint       { get { return this.serviceEndPoint; } }
    public int CameraCount                  { get { return this.cameraCount; } }
    public int CameraResolutionWidth        { get { return this.cameraResolutionWidth; } }
    public int CameraResolutionHeight       { get { return this.cameraResolutionHeight; } }
    public bool IsPortrait                  { get { return this.isPortrait; } }
    public int ChildrenCount                { get { return this.childrenCount; } }
    public Guid? ParentAdvertisingId        { get { return this.parentAdvertisingId; } }
    public int? OrderIndexAmongSiblings     { get { return this.orderIndexAmongSiblings; } }
    public Version APIVersion               { get { return this.apiVersion; } }
    /// <summary>
    /// A count of zero or less means the source is not a parent.
    /// </summary>
    public bool IsParent                    { get { return this.childrenCount > 0; } }
    public bool IsChild                     { get { return this.parentAdvertisingId.HasValue; } }

    public bool IsParentOf(LiveSourceInfo liveSource)
    {
      // Requires both sides of the link. A child naming this source's id still returns false when
      // this source reports ChildrenCount 0, and a null argument returns false.
      return this.IsParent && liveSource != null && liveSource.IsChild && liveSource.ParentAdvertisingId == this.AdvertisingId;
    }

    public override string ToString()
    {
      // Passes the raw hostName field, not the HostName property, so an unset host name is
      // formatted as null or empty rather than as the address.
      return string.Format(ResourceStrings4.GetString(-194576411), this.hostName, this.serviceEndPoint, this.apiVersion, this.cameraCount, this.cameraResolutionWidth, this.cameraResolutionHeight, this.childrenCount, this.parentAdvertisingId, this.orderIndexAmongSiblings);
    }

    public bool Equals(LiveSourceInfo other)
    {
      if (other is not { })
      {
        return false;
      }

      // Compares the raw hostName, so null and empty count as different here even though HostName
      // reports the same text for both. serviceEndPoint and apiVersion must be non-null on this
      // instance.
      return this.advertisingId.Equals(other.advertisingId)
             && this.hostName == other.hostName
             && this.serviceEndPoint.Equals(other.serviceEndPoint)
             && this.cameraCount == other.cameraCount
             && this.cameraResolutionWidth == other.cameraResolutionWidth
             && this.cameraResolutionHeight == other.cameraResolutionHeight
             && this.childrenCount == other.childrenCount
             && this.parentAdvertisingId.Equals(other.parentAdvertisingId)
             && this.orderIndexAmongSiblings == other.orderIndexAmongSiblings
             && this.apiVersion.Equals(other.apiVersion);
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as LiveSourceInfo);
    }

    public override  int GetHashCode()
    {
      // Null host name, parent id and order index are replaced by empty string, Guid.Empty and -1,
      // so hashing never dereferences null in those fields. Equal instances still produce equal
      // hashes.
      return this.advertisingId.GetHashCode()
             ^ (this.hostName ?? string.Empty).GetHashCode()
             ^ this.serviceEndPoint.GetHashCode()
             ^ this.cameraCount
             ^ this.cameraResolutionWidth
             ^ this.cameraResolutionHeight
             ^ this.childrenCount
             ^ (this.parentAdvertisingId ?? Guid.Empty).GetHashCode()
             ^ (this.orderIndexAmongSiblings ?? -1)
             ^ this.apiVersion.GetHashCode();
    }

    public static bool operator ==(LiveSourceInfo left, LiveSourceInfo right)
    {
      // Two null operands are equal; a null left with a non-null right is not.
      if (left is not { })
      {
        return right is not { };
      }
      return left.Equals(right);
    }

    public static bool operator !=(LiveSourceInfo left, LiveSourceInfo right)
    {
      return !(left == right);
    }
  }

}
