#region ' Using '
/** Using **/
using System;

using System.IO;
#endregion

namespace cytaRia {
	/// <summary>
	/// Passes every stream operation through to the wrapped stream, but closing or disposing it
	/// only flushes and marks the wrapper closed, leaving the wrapped stream open for its owner.
	/// </summary>
	public sealed class NonClosingStreamWrapper : Stream {
		readonly Stream stream;
		/// <summary>
		/// Once set, most members throw through CheckNotClosed, and the Can* properties report
		/// false.
		/// </summary>
		bool closed;

		public NonClosingStreamWrapper(Stream stream) {
			this.stream = stream;
		}

		/// <summary>
		/// Gives access to the wrapped stream and stays usable after the wrapper is closed.
		/// </summary>
		public Stream BaseStream {
			get { return stream; }
		}

		void CheckNotClosed() {
			if (closed) {
				throw new InvalidOperationException("Stream wrapper has been closed");
			}
		}

		public override IAsyncResult BeginRead(
			byte[] buffer,
			int offset,
			int count,
			AsyncCallback callback,
			object state) {
			CheckNotClosed();
			return stream.BeginRead(buffer, offset, count, callback, state);
		}

		public override IAsyncResult BeginWrite(
			byte[] buffer,
			int offset,
			int count,
			AsyncCallback callback,
			object state) {
			CheckNotClosed();
			return stream.BeginWrite(buffer, offset, count, callback, state);
		}

		public override bool CanRead {
			get { return !closed && stream.CanRead; }
		}

		public override bool CanSeek {
			get { return !closed && stream.CanSeek; }
		}

		public override bool CanWrite {
			get { return !closed && stream.CanWrite; }
		}

		public override void Close() {
			// Flushes only on the first close, so repeated Close or Dispose calls never touch the
			// underlying stream once the wrapper is closed.
			if (!closed)
				stream.Flush();

			closed = true;
			// Don't close the underlying stream
		}

		/// <summary>
		/// Remoting is refused outright for this wrapper rather than forwarded.
		/// </summary>
		public override System.Runtime.Remoting.ObjRef CreateObjRef(Type requestedType) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// End calls also check the closed flag, so an asynchronous operation begun before Close
		/// cannot be completed through the wrapper afterwards.
		/// </summary>
		public override int EndRead(IAsyncResult asyncResult) {
			CheckNotClosed();
			return stream.EndRead(asyncResult);
		}

		public override void EndWrite(IAsyncResult asyncResult) {
			CheckNotClosed();
			stream.EndWrite(asyncResult);
		}

		public override void Flush() {
			CheckNotClosed();
			stream.Flush();
		}

		public override object InitializeLifetimeService() {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Length, Position and Seek need a seekable underlying stream; the wrapper adds only the
		/// closed check.
		/// </summary>
		public override long Length {
			get {
				CheckNotClosed();
				return stream.Length;
			}
		}

		public override long Position {
			get {
				CheckNotClosed();
				return stream.Position;
			}
			set {
				CheckNotClosed();
				stream.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count) {
			CheckNotClosed();
			return stream.Read(buffer, offset, count);
		}

		public override int ReadByte() {
			CheckNotClosed();
			return stream.ReadByte();
		}

		public override long Seek(long offset, SeekOrigin origin) {
			CheckNotClosed();
			return stream.Seek(offset, origin);
		}

		public override void SetLength(long value) {
			CheckNotClosed();
			stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			CheckNotClosed();
			stream.Write(buffer, offset, count);
		}

		public override void WriteByte(byte value) {
			CheckNotClosed();
			stream.WriteByte(value);
		}
	}
}
