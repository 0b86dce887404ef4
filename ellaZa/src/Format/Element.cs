/*
 * Three nested binary elements: a Tail holds TrackTails, each TrackTail holds ItemTails, and every
 * level carries its own byte array. Write emits a begin marker, the data, the child list and an
 * end marker. Read consumes the same fields in the same order, so the two must change together.
 * The constructors that take readonly interfaces rebuild the tree level by level. Equality
 * compares the data and the child lists through helper extensions, and hash codes XOR the same two
 * parts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using ellaZa.Properties;

namespace ellaZa.Format {
	/// <summary>
	/// Internal part of video file / stream which has fixed size and position.
	/// Usually elements contain nested elements of fixed type and list elements of fixed size.
	/// </summary>
	public sealed class ItemTail : IElement, IDataReadonly {
		public ItemTail() { }
		
		/// <summary>
		/// Only the array reference is taken, so this instance and the source share one array, and
		/// changes to its contents show in both.
		/// </summary>
		public ItemTail(IDataReadonly itemTail) {
			this.Data = itemTail.Data;
		}

		#region IDataReadonly members

		public byte[] Data { get; set; }

		#endregion

		#region IElement members

		/// <summary>
		/// The layout is begin marker, data, end marker; Read below has to consume exactly these
		/// fields in this order.
		/// </summary>
		void IElement.Write(BinaryWriter writer) {
			writer.Write(Markers.ItemTailBeginMarker);
			writer.WriteData(Data);
			writer.Write(Markers.ItemTailEndMarker);
		}

		/// <summary>
		/// Mirrors Write, checking each marker at the position where Write put it.
		/// </summary>
		void IElement.Read(BinaryReader reader) {
			reader.CheckMarker(Markers.ItemTailBeginMarker);
			Data = reader.ReadData();
			reader.CheckMarker(Markers.ItemTailEndMarker);
		}

		#endregion

		#region Object overriden methods

		/// <summary>
		/// A null or any object that is not an ItemTail gives false; otherwise the Data arrays are
		/// compared with DeepEquals.
		/// </summary>
		public override bool Equals(object obj) {
			var other = obj as ItemTail;
			if(ReferenceEquals(other, null))
				return false;
			return HelperExtensions.DeepEquals(Data, other.Data);
		}

		public override int GetHashCode() {
			return HelperExtensions.GetDeepHashCode(Data);
		}

		#endregion
	}

	/// <summary>
	/// Internal part of video file / stream which has fixed size and position.
	/// Usually elements contain nested elements of fixed type and list elements of fixed size.
	/// </summary>
	public sealed class TrackTail : IElement, ITrackTailReadonly {
		/// <summary>
		/// The field is readonly, but the list is not: Read passes it to ReadElements and the copy
		/// constructor appends to it.
		/// </summary>
		public readonly System.Collections.Generic.IList<ItemTail> ItemTails = new System.Collections.Generic.List<ItemTail>();

		public TrackTail() {	}
		
		/// <summary>
		/// A new ItemTail is built for each source item, so the list is new, but each Data array is
		/// still shared with the source.
		/// </summary>
		public TrackTail(ITrackTailReadonly trackTail) {
			this.Data = trackTail.Data;
			foreach(var itemTail in trackTail.ItemTails)
				this.ItemTails.Add(new ItemTail(itemTail));
		}

		#region IDataReadonly members

		public byte[] Data { get; set; }

		#endregion

		#region IElement members

		/// <summary>
		/// Child items are written after the track's own data and before its end marker; Read
		/// follows the same order.
		/// </summary>
		void IElement.Write(BinaryWriter writer) {
			writer.Write(Markers.TrackTailBeginMarker);
			writer.WriteData(Data);
			ItemTails.WriteElements(writer);
			writer.Write(Markers.TrackTailEndMarker);
		}

		void IElement.Read(BinaryReader reader) {
			reader.CheckMarker(Markers.TrackTailBeginMarker);
			Data = reader.ReadData();
			ItemTails.ReadElements(reader);
			reader.CheckMarker(Markers.TrackTailEndMarker);
		}

		#endregion

		#region Object overriden methods

		public override bool Equals(object obj) {
			var other = obj as TrackTail;
			if(ReferenceEquals(other, null))
				return false;
			// Both the data and every item tail must match for two tracks to be equal.
			return HelperExtensions.DeepEquals(Data, other.Data) && ItemTails.ElementEquals(other.ItemTails);
		}

		public override int GetHashCode() {
			// XORs the same two parts that Equals compares.
			return HelperExtensions.GetDeepHashCode(Data) ^ ItemTails.GetElementHashCode();
		}

		#endregion

		#region ITrackTailReadonly members

		/// <summary>
		/// Cast gives a lazy view over the live list, so later changes to ItemTails show through
		/// it.
		/// </summary>
		System.Collections.Generic.IEnumerable<IDataReadonly> ITrackTailReadonly.ItemTails {
			get { return ItemTails.Cast<IDataReadonly>(); }
		}

		#endregion
	}

	/// <summary>
	/// Internal part of video file / stream which has fixed size and position.
	/// Usually elements contain nested elements of fixed type and list elements of fixed size.
	/// </summary>
	public sealed class Tail : IElement, ITailReadonly {
		public readonly System.Collections.Generic.IList<TrackTail> TrackTails = new System.Collections.Generic.List<TrackTail>();

		public Tail() {	}
		
		/// <summary>
		/// Copies the structure of the source the same way as TrackTail, sharing each Data array.
		/// </summary>
		public Tail(ITailReadonly tail) {
			this.Data = tail.Data;
			foreach(var trackTail in tail.TrackTails)
				this.TrackTails.Add(new TrackTail(trackTail));
		}

		#region IDataReadonly members

		public byte[] Data { get; set; }

		#endregion

		#region IElement members

		void IElement.Write(BinaryWriter writer) {
			writer.Write(Markers.TailBeginMarker);
			writer.WriteData(Data);
			TrackTails.WriteElements(writer);
			writer.Write(Markers.TailEndMarker);
		}

		void IElement.Read(BinaryReader reader) {
			reader.CheckMarker(Markers.TailBeginMarker);
			Data = reader.ReadData();
			TrackTails.ReadElements(reader);
			reader.CheckMarker(Markers.TailEndMarker);
		}

		#endregion

		#region Object overriden methods

		/// <summary>
		/// Equal when the data and every track tail, compared in list order, match.
		/// </summary>
		public override bool Equals(object obj) {
			var other = obj as Tail;
			if(ReferenceEquals(other, null))
				return false;
			return HelperExtensions.DeepEquals(Data, other.Data) && TrackTails.ElementEquals(other.TrackTails);
		}

		public override int GetHashCode() {
			return HelperExtensions.GetDeepHashCode(Data) ^ TrackTails.GetElementHashCode();
		}

		#endregion

		#region ITailReadonly members

		System.Collections.Generic.IEnumerable<ITrackTailReadonly> ITailReadonly.TrackTails {
			get { return TrackTails.Cast<ITrackTailReadonly>(); }
		}

		#endregion
	}
}
