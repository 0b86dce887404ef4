/*
 * Models one track's header: its TrackKind, opaque Data and the ItemHeaders of that track. Write
 * and Read serialize it between TrackHeaderBeginMarker and TrackHeaderEndMarker, and both run
 * ValidateItems. On failure, Write throws ArgumentException before writing anything, and Read
 * throws FileFormatException after consuming the whole element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ellaZa.Format
{
    public sealed class TrackHeader : IElement, ITrackHeaderReadonly
    {
        public readonly IList<ItemHeader> ItemHeaders = new List<ItemHeader>();

        public TrackHeader()
        {
        }

        /// <summary>
        /// Rebuilds each item header through ItemHeader's copy constructor, while Data stays the
        /// same array reference.
        /// </summary>
        public TrackHeader(ITrackHeaderReadonly trackHeader)
        {
            Kind = trackHeader.Kind;
            Data = trackHeader.Data;

            foreach (var it in trackHeader.ItemHeaders)
            {
                ItemHeaders.Add(new ItemHeader(it));
            }
        }


        public TrackKind Kind { get; set; }

        public byte[] Data { get; set; }


        void IElement.Write(BinaryWriter writer)
        {
            // Checked before the begin marker, so an invalid track leaves no partial bytes in the
            // stream.
            if (!ValidateItems())
                throw new ArgumentException("ItemHeaders");

            writer.Write(Markers.TrackHeaderBeginMarker);

            writer.Write((short)Kind);
            writer.WriteData(Data);
            ItemHeaders.WriteElements(writer);

            writer.Write(Markers.TrackHeaderEndMarker);
        }

        void IElement.Read(BinaryReader reader)
        {
            reader.CheckMarker(Markers.TrackHeaderBeginMarker);

            Kind = (TrackKind)reader.ReadInt16();
            Data = reader.ReadData();
            ItemHeaders.ReadElements(reader);

            reader.CheckMarker(Markers.TrackHeaderEndMarker);

            // Validation follows the end marker, so the reader has already moved past this element
            // when the exception is thrown.
            if (!ValidateItems())
                throw new FileFormatException();
        }

        /// <summary>
        /// Valid only with at least one item header, no nulls, and every TypeId accepted by
        /// ItemTypeIdRanges for Kind; an empty list fails even when Kind is correct.
        /// </summary>
        private bool ValidateItems()
        {
            if (ItemHeaders.Count == 0)
                return false;

            foreach (var it in ItemHeaders)
            {
                if (it == null)
                    return false;

                if (!ItemTypeIdRanges.DoesItemTypeIdCorrespondToTrackKind(it.TypeId, Kind))
                    return false;
            }

            return true;
        }


        public override bool Equals(object obj)
        {
            var v = obj as TrackHeader;

            if (ReferenceEquals(v, null))
                return false;

            if (Kind != v.Kind)
                return false;

            if (!Data.DeepEquals(v.Data))
                return false;

            return ItemHeaders.ElementEquals(v.ItemHeaders);
        }

        public override int GetHashCode()
        {
            return (short)Kind
                   ^ Data.GetDeepHashCode()
                   ^ ItemHeaders.GetElementHashCode();
        }


        IEnumerable<IItemHeaderReadonly> ITrackHeaderReadonly.ItemHeaders
        {
            get { return ItemHeaders.Cast<IItemHeaderReadonly>(); }
        }
    }
}
