/*
 * Models the top-level file header: video kind, frame rate, opaque data, an author SID, camera
 * heights and track headers. It serializes through IElement between HeaderBeginMarker and
 * HeaderEndMarker, and Read consumes fields in the same order Write emits them. Equals and
 * GetHashCode compare contents but leave AuthorSid out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace ellaZa.Format
{
    public sealed class Header : IElement, IHeaderReadonly
    {
        /// <summary>
        /// Both lists are readonly fields, so their contents change but the instances never do;
        /// callers holding a reference see later edits.
        /// </summary>
        public readonly List<double?> CamerasHeightsInMeters = new List<double?>();
        public readonly List<TrackHeader> TrackHeaders = new List<TrackHeader>();

        public Header()
        {
            // A new header records the current Windows user's SID as its author. AuthorSid stays
            // null if there is no identity or SID, as on platforms other than Windows.
            var windowsId = System.Environment.OSVersion.Platform == System.PlatformID.Win32NT ? WindowsIdentity.GetCurrent() : null;

            if (windowsId != null)
            {
                var sid = windowsId.User;

                if (sid != null)
                {
                    AuthorSid = sid.Value;
                }
            }
        }

        /// <summary>
        /// Copies scalars and camera heights. Data keeps the same array reference rather than a
        /// copy, and each track header is rebuilt through TrackHeader's copy constructor. header
        /// must not be null.
        /// </summary>
        public Header(IHeaderReadonly header)
        {
            AuthorSid = header.AuthorSid;
            Data = header.Data;
            FramesPerSecond = header.FramesPerSecond;
            Kind = header.Kind;

            foreach (var it in header.CamerasHeightsInMeters)
            {
                CamerasHeightsInMeters.Add(it);
            }

            foreach (var it in header.TrackHeaders)
            {
                TrackHeaders.Add(new TrackHeader(it));
            }
        }


        public VideoKind Kind { get; set; }

        public double FramesPerSecond { get; set; }

        public string AuthorSid { get; set; }

        public byte[] Data { get; set; }


        /// <summary>
        /// Field order here is the on-disk layout and must match Read exactly. A null AuthorSid is
        /// written as an empty string, so it reads back as empty, not null.
        /// </summary>
        void IElement.Write(System.IO.BinaryWriter writer)
        {
            writer.Write(Markers.HeaderBeginMarker);

            writer.Write((short)Kind);
            writer.Write(FramesPerSecond);
            writer.WriteData(Data);
            CamerasHeightsInMeters.Write(writer);
            TrackHeaders.WriteElements(writer);
            writer.Write(AuthorSid ?? string.Empty);

            writer.Write(Markers.HeaderEndMarker);
        }

        void IElement.Read(System.IO.BinaryReader reader)
        {
            reader.CheckMarker(Markers.HeaderBeginMarker);

            Kind = (VideoKind)reader.ReadInt16();
            FramesPerSecond = reader.ReadDouble();
            Data = reader.ReadData();
            CamerasHeightsInMeters.Read(reader);
            TrackHeaders.ReadElements(reader);
            AuthorSid = reader.ReadString();

            reader.CheckMarker(Markers.HeaderEndMarker);
        }


        /// <summary>
        /// Compares Kind, FramesPerSecond, Data contents, camera heights and track headers;
        /// AuthorSid is ignored, so headers by different authors can be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var v = obj as Header;

            if (ReferenceEquals(v, null))
                return false;

            if (Kind != v.Kind)
                return false;

            if (FramesPerSecond != v.FramesPerSecond)
                return false;

            if (!Data.DeepEquals(v.Data))
                return false;

            if (!CamerasHeightsInMeters.DeepEquals(v.CamerasHeightsInMeters))
                return false;

            return TrackHeaders.ElementEquals(v.TrackHeaders);
        }

        /// <summary>
        /// XORs the same members Equals checks, so equal headers hash equally; AuthorSid is left
        /// out here as it is in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (short)Kind
                   ^ FramesPerSecond.GetHashCode()
                   ^ Data.GetDeepHashCode()
                   ^ CamerasHeightsInMeters.GetDeepHashCode()
                   ^ TrackHeaders.GetElementHashCode();
        }


        IEnumerable<double?> IHeaderReadonly.CamerasHeightsInMeters
        {
            get { return CamerasHeightsInMeters; }
        }

        /// <summary>
        /// LINQ Cast is deferred, so the sequence reflects the list's contents at enumeration time.
        /// </summary>
        IEnumerable<ITrackHeaderReadonly> IHeaderReadonly.TrackHeaders
        {
            get { return TrackHeaders.Cast<ITrackHeaderReadonly>(); }
        }
    }
}
