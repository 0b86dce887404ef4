/*
 * Caches a bounded number of frame copies keyed by frame index, and runs a caller's action on a
 * frame taken from the cache or read directly from the shared reader. A background thread, started
 * or retargeted by StartReading and ended by StopReading, steps through indices from a start point
 * and copies each missing frame into the cache. When the cache is full it evicts a frame outside
 * the range it is reading. framesLock guards the dictionary, the reader's Monitor serialises
 * seeks, and each cached frame's Monitor marks it as in use so eviction passes over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ellaZa.Format;

namespace ellaZa.Player
{
	partial class Player
	{
		class FrameBuffer
		{
			readonly VideoReader reader;
			int[] trackItemCounts;
			readonly Dictionary<int, BufferedVideoFrame> frames;
			readonly int capacity;
			readonly ReaderWriterLockSlim framesLock = new ReaderWriterLockSlim();

			volatile Thread thread;
			readonly object startStopSyncObj = new object();
			readonly AutoResetEvent startReading = new AutoResetEvent(false);
			readonly AutoResetEvent stopReading = new AutoResetEvent(false);
			volatile int readingStartIndex;
			volatile int readingIncrement;

			public FrameBuffer(VideoReader reader, int capacity)
			{
				this.reader = reader;
				this.trackItemCounts = reader.Header.TrackHeaders.Select(th => th.ItemHeaders.Count()).ToArray();
				this.frames = new Dictionary<int, BufferedVideoFrame>(capacity);
				this.capacity = capacity;
			}

			/// <summary>
			/// On a hit the frame is locked. On a miss the reader is locked and the cache checked
			/// again, because the reading thread may have added the frame meanwhile. If it is still
			/// missing, the reader stays locked for the seek and action below. Either lock is taken
			/// before the read lock is released, so the frame cannot be evicted in between.
			/// </summary>
			public void ProcessFrame(int index, Action<IVideoFrame> action)
			{
				BufferedVideoFrame frame;

				framesLock.EnterReadLock();
				try
				{
					if (!frames.TryGetValue(index, out frame))
					{
						Monitor.Enter(reader);
						if (frames.TryGetValue(index, out frame))
						{
							Monitor.Exit(reader);
						}
						else
						{
							frame = null;
						}
					}

					if (frame != null)
						Monitor.Enter(frame);
				}
				finally
				{
					framesLock.ExitReadLock();
				}

				if (frame != null)
				{
					try
					{
						action(frame);
					}
					finally
					{
						Monitor.Exit(frame);
					}
				}
				else
				{
					try
					{
						reader.Seek(index);
						action(reader.CurrentFrame);
					}
					finally
					{
						Monitor.Exit(reader);
					}
				}
			}

			public void StopReading()
			{
				lock (startStopSyncObj)
				{
					if (thread != null)
					{
						stopReading.Set();
						thread.Join();
						thread = null;
					}
				}
			}

			public void StartReading(int fromIndex, int indexIncrement)
			{
				lock (startStopSyncObj)
				{
					if (thread == null)
					{
						thread = new Thread(ReadFrames) { Name = "Read frames (FrameBuffer)", IsBackground = true };
						thread.Start();
					}

					readingStartIndex = fromIndex;
					readingIncrement = indexIncrement;
					startReading.Set();
				}
			}

			void ReadFrames()
			{
				var stop = false;
				do
				{
					stop = WaitHandle.WaitAny(new[] { startReading, stopReading }) == 1;
					if (!stop)
					{
						// Start index and step are read under the lock StartReading writes them
						// with, so they form a matching pair; if the lock is busy this wake-up is
						// skipped and the loop waits for the next signal.
						if (!Monitor.TryEnter(startStopSyncObj))
							continue;

						var indexToKeepBetween = readingStartIndex;
						var readIndexIncrement = readingIncrement;
						Monitor.Exit(startStopSyncObj);

						for (var readIndex = indexToKeepBetween; 0<= readIndex && readIndex < FrameCount; readIndex += readIndexIncrement)
						{
							if (!TryCacheFrame(readIndex, indexToKeepBetween))
								break;

							if (stopReading.WaitOne(0))
							{
								stop = true;
								break;
							}
						}
					}
				}
				while (!stop);
			}

			/// <summary>
			/// Returns false only when the cache is full and nothing outside min(index,
			/// start)..max(index, start) can be evicted. An evicted frame object is reused for the
			/// new index. The upgradeable lock keeps the dictionary unchanged by other writers
			/// while the copy runs under the reader lock.
			/// </summary>
			bool TryCacheFrame(int index, int indexToKeepBetween)
			{
				framesLock.EnterUpgradeableReadLock();
				try
				{
					if (frames.ContainsKey(index))
						return true;

					BufferedVideoFrame frame = null;
					if (frames.Count == capacity)
					{
						var point = FindIndexToRemove(Math.Min(index, indexToKeepBetween), Math.Max(index, indexToKeepBetween));
						if (point >= 0)
						{
							framesLock.EnterWriteLock();
							try
							{
								frame = frames[point];
								// A frame whose Monitor is held is in use by ProcessFrame and is
								// left in place.
								if (Monitor.TryEnter(frame))
								{
									frames.Remove(point);
									Monitor.Exit(frame);
								}
								else
								{
									frame = null;
								}
							}
							finally
							{
								framesLock.ExitWriteLock();
							}
						}

						if (frame == null)
							return false;
					}

					if (frame == null)
						frame = new BufferedVideoFrame(trackItemCounts);

					lock (reader)
					{
						reader.Seek(index);
						frame.CopyFrom(reader.CurrentFrame);
					}

					framesLock.EnterWriteLock();
					try
					{
						frames.Add(index, frame);
						return true;
					}
					finally
					{
						framesLock.ExitWriteLock();
					}
				}
				finally
				{
					framesLock.ExitUpgradeableReadLock();
				}
			}

			/// <summary>
			/// Example: reading forward from start 100 at index 130 keeps keys 100 to 130, and may
			/// return 95 or 140 if no caller holds that frame.
			/// </summary>
			int FindIndexToRemove(int minIndexToKeep, int maxIndexToKeep)
			{
				foreach (var key in frames.Keys)
				{
					if (key < minIndexToKeep || key > maxIndexToKeep)
					{
						var frame = frames[key];
						if (Monitor.TryEnter(frame))
						{
							Monitor.Exit(frame);
							return key;
						}
					}
				}
				return -1;
			}

			public int FrameCount { get { return reader.FrameCount; } }
		}
	}
}
