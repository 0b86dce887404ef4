/*
 * Collects formatted trace output in memory as a bounded first-in-first-out log and raises an
 * event for each new entry. The message-bearing TraceEvent overloads and Write/WriteLine check the
 * optional Filter, then pass the text to EnqueueMessage. EnqueueMessage stamps it with local time,
 * drops the oldest entry once capacity is reached, and appends it under a lock. GetMessages hands
 * out a snapshot copy taken under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace cytaRia
{
	public class AccumulatingTraceListener : TraceListener
	{
		public class MessageEventArgs : EventArgs
		{
			private readonly string message;

			public MessageEventArgs( string message )
			{
				this.message = message;
			}

			public string Message
			{
				get { return message; }
			}
		}

		public event EventHandler<MessageEventArgs> NewMessage;

		/// <summary>
		/// Upper bound on retained messages; once the queue holds this many, each new message
		/// evicts the oldest.
		/// </summary>
		private readonly int capacity;
		/// <summary>
		/// Pre-sized to capacity; a negative capacity makes the Queue constructor throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private readonly Queue< string > messages;
		/// <summary>
		/// Guards the queue only; the NewMessage event is raised outside this lock.
		/// </summary>
		private readonly object sync = new object();

		public AccumulatingTraceListener( int capacity = 1000 )
		{
			this.capacity = capacity;
			this.messages = new Queue< string >( capacity );
		}

		public override bool IsThreadSafe
		{
			get { return true; }
		}

		public override void TraceEvent( TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message )
		{
			if( Filter != null && !Filter.ShouldTrace( eventCache, source, eventType, id, message, null, null, null ) )
			{
				return;
			}

			// TraceEventCache.DateTime is UTC, so it is converted to local time to match the
			// DateTime.Now stamps that Write uses.
			EnqueueMessage( eventCache.DateTime.ToLocalTime(), "{0}: {1}", eventType, message );
		}

		public override void TraceEvent( TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args )
		{
			if( Filter != null && !Filter.ShouldTrace( eventCache, source, eventType, id, format, args, null, null ) )
			{
				return;
			}

			// The caller's format is expanded here, so EnqueueMessage receives finished text as
			// its single argument.
			EnqueueMessage( eventCache.DateTime.ToLocalTime(), "{0}: {1}", eventType, string.Format( format, args ) );
		}

		public override void TraceEvent( TraceEventCache eventCache, string source, TraceEventType eventType, int id )
		{
			base.TraceEvent( eventCache, source, eventType, id );
		}

		public override void Write( string message )
		{
			// Write carries no event data, so the filter is asked about a Verbose event with id 0
			// and no source or text.
			if( Filter != null && !Filter.ShouldTrace( null, null, TraceEventType.Verbose, 0, null, null, null, null ) )
			{
				return;
			}

			EnqueueMessage( DateTime.Now, message );
		}

		public override void WriteLine( string message )
		{
			// No line handling of its own: each call stores one entry, just as Write does.
			Write( message );
		}

		private void EnqueueMessage( DateTime dateTime, string messageOrFormat, params object[] args )
		{
			// Example: "Started" traced at 14:05:09.042 becomes "14:05:09.042: Started". With no
			// args (the Write path), messageOrFormat is used verbatim, so braces in plain text are
			// not parsed as format items.
			string message = string.Format( "{0:HH':'mm':'ss'.'fff}: {1}", dateTime, args?.Length > 0 ? string.Format( messageOrFormat, args ) : messageOrFormat );

			lock( this.sync )
			{
				// Evicting before enqueueing keeps Count at or below capacity.
				if( this.messages.Count == this.capacity )
				{
					this.messages.Dequeue();
				}
				this.messages.Enqueue( message );
			}

			// Raised after the lock is released, so handlers may call GetMessages without
			// deadlocking. Other threads may queue later messages before this event fires.
			OnNewMessage( message );
		}

		private void OnNewMessage( string message )
		{
			NewMessage?.Invoke( this, new MessageEventArgs( message ) );
		}

		public IEnumerable< string > GetMessages()
		{
			lock( this.sync )
			{
				// Returns a copy, oldest first, that callers can enumerate while other threads
				// keep tracing.
				return this.messages.ToArray();
			}
		}
	}
}
