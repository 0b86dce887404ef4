/*
 * Combines any number of live motion-capture sources behind one object so callers can drive them
 * as a single source. LoadSources creates a LiveSource and a session for each info record and
 * keeps them in two parallel lists in the same order. It also forwards each source's data
 * notifications as this manager's DataChanged event. Start, validate, readiness and
 * frame-processing calls fan out to every source, mostly on parallel tasks, and succeed only when
 * each source succeeded. ReleaseSources, which Dispose also runs, disposes everything and raises
 * both events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using cytaRia;
using cymeRo.Communication.Realtime;
using cymeRo.Communication.Realtime.MainOperations;
using quasaNia;
using JetBrains.Annotations;

namespace evveTix.MotionCapture.Realtime
{
    //wraps [0..oo] LiveSource while being able to be used as a single one
    //if one source fails, the entire operation fails
    internal sealed class LiveSourcesManager : IDisposable
    {
        /// <summary>
        /// Kept in load order, and r_srcsSettings[i] belongs to r_srcs[i]. ProcessFrames relies on
        /// this order to slice its flat frame array.
        /// </summary>
        readonly List<LiveSource> r_srcs = new List<LiveSource>();
        readonly List<SourceSession> r_srcsSettings = new List<SourceSession>();

        /// <summary>
        /// Handler chains are swapped lock-free by the Add/Remove methods below rather than by a C#
        /// event.
        /// </summary>
        EventHandler r_SourcesChanged;
        EventHandler r_DataChanged;

        public LiveSourcesManager()
        {
        }

        /// <summary>
        /// Any previously loaded sources are released first, so each call replaces the set rather
        /// than appending to it.
        /// </summary>
        public void LoadSources(IEnumerable<LiveSourceInfo> srcInfos)
        {
            ReleaseSources();

            try
            {
                foreach (var srcInfo in srcInfos)
                {
                    var src = new LiveSource(srcInfo);
                    var srcSettings = src.CreateSession();

                    // The source is disposed here because it has not been added to r_srcs yet, so
                    // the ReleaseSources call in the catch block would not reach it.
                    if (srcSettings == null)
                    {
                        src.Dispose();
                        throw new ApplicationException("Failed to load first source settings from " + srcInfo.HostName);
                    }

                    r_srcs.Add(src);
                    r_srcsSettings.Add(srcSettings);

                    // Subscribed only after both lists hold the pair; ReleaseSources unsubscribes
                    // before disposing.
                    src.AddDataChanged(Src_DataAdded);
                }
            }
            catch
            {
                // Leaves the manager empty after a partial load, then rethrows, so a failed call
                // never leaves some sources loaded.
                ReleaseSources();
                throw;
            }

            // Also raised for an empty input sequence.
            DelegateHelper.RaiseEvent(this, r_SourcesChanged);
        }

        public void ReleaseSources()
        {
            // Both events fire only if something was actually released, so releasing an empty
            // manager stays silent.
            var raiseTelemUpd = false;

            if (r_srcs.Any())
            {
                foreach (var liveSrc in r_srcs)
                {
                    liveSrc.RemoveDataChanged(Src_DataAdded);
                    liveSrc.Dispose();
                }

                r_srcs.Clear();

                raiseTelemUpd = true;
            }

            if (r_srcsSettings.Any())
            {
                foreach (var srcDet in r_srcsSettings)
                {
                    srcDet.Dispose();
                }

                r_srcsSettings.Clear();

                raiseTelemUpd = true;
            }

            if (raiseTelemUpd)
            {
                DelegateHelper.RaiseEvent(this, r_SourcesChanged);
                DelegateHelper.RaiseEvent(this, r_DataChanged);
            }
        }

        public void Dispose()
        {
            ReleaseSources();
        }

        public void AddSourcesChanged(EventHandler handler)
        {
            EventHandler current = r_SourcesChanged;
            EventHandler previous;
            // If another thread replaced the field between the read and CompareExchange, the
            // returned value differs from previous and the combination is recomputed from the
            // newer chain.
            do
            {
                previous = current;
                var combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref r_SourcesChanged, combined, previous);
            } while (current != previous);
        }

        public void RemoveSourcesChanged(EventHandler handler)
        {
            EventHandler current = r_SourcesChanged;
            EventHandler previous;
            do
            {
                previous = current;
                var remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref r_SourcesChanged, remaining, previous);
            } while (current != previous);
        }

        public bool HasSessions()
        {
            // Needs at least one source and at least one session currently returning data; the
            // other sessions may still return null.
            return r_srcs.Any() && r_srcsSettings.Any() && r_srcsSettings.Any(x => x.GetData() != null);
        }

        public float MinimumFrameRate()
        {
            // Reports the slowest source, for example 100 for sources at 120 and 100; 0 when
            // nothing is loaded.
            return r_srcs.Any() ? r_srcs.Min(x => x.GetFrameRate()) : 0;
        }

        public void AddDataChanged(EventHandler handler)
        {
            EventHandler current = r_DataChanged;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref r_DataChanged, combined, previous);
            } while (current != previous);
        }

        public void RemoveDataChanged(EventHandler handler)
        {
            EventHandler current = r_DataChanged;
            EventHandler previous;
            do
            {
                previous = current;
                var remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref r_DataChanged, remaining, previous);
            } while (current != previous);
        }

        void Src_DataAdded(object sender, EventArgs e)
        {
            DelegateHelper.RaiseEvent(this, r_DataChanged);
        }

        public bool StartSources(bool enable)
        {
            if (r_srcs.Any())
            {
                var src0 = r_srcs.First();

                // The first source starts alone and its timeout output is handed to the others. If
                // it fails, no other source is started, and its error output is not used.
                if (!src0.Start(enable, null, out var timeout, out var error))
                {
                    return false;
                }

                var src1 = r_srcs.Skip(1);

                if (!src1.Any())
                {
                    return true;
                }

                // Skip is lazy, so src1 is re-enumerated over r_srcs here; each Select index lines
                // up with a slot in success.
                var success = new bool[src1.Count()];

                var tasks = src1.Select((src, ind) => Task.Run(() => success[ind] = src.Start(enable, timeout, out _, out _))).ToArray();
                Task.WaitAll(tasks);

                return success.All(success_ => success_);
            }

            // With no sources loaded, starting counts as failure.
            return false;
        }

        public LiveData GetLiveData()
        {
            var samples = new LiveDataSample[r_srcsSettings.Count];

            // Each session is sampled on its own task, and each sample is written to the slot
            // matching its session index.
            var tasks = r_srcsSettings.Select((x, ind) => Task.Run(() => samples[ind] = new LiveDataSample(x.GetData(), 10)))
                .ToArray();
            Task.WaitAll(tasks);

            // A single source is returned as its own sample without a merger.
            if (samples.Length == 1)
            {
                return samples[0];
            }

            // Array covariance lets the sample array pass as LiveData[] without copying.
            LiveData[] lds = samples;

            var s1 = new LiveDataMerger(lds, 1);
            return s1;
        }

        public bool CheckStatus(LiveSourceStatus makeSure)
        {
            var allDidIt = true;

            // Not short-circuited: every source gets EnsureStatus even after one fails, one at a
            // time.
            foreach (var src in r_srcs)
            {
                if (!src.EnsureStatus(makeSure, null, null))
                {
                    allDidIt = false;
                }
            }

            return allDidIt;
        }

        public bool AllHaveStatus(LiveSourceStatus status)
        {
            // True when no sources are loaded, since All on an empty list is true.
            return r_srcs.All(src => src.Status == status);
        }

        public bool ProcessFrames(CameraFrame[] sldChgPacks, float sldChgDur)
        {
            // sldChgPacks is flat, one frame per camera in source order. For sources with 2 and 3
            // cameras, source 0 takes indices 0–1 and source 1 takes 2–4. Extra trailing frames
            // are ignored, and too few throw IndexOutOfRangeException.
            var sldChgPacksBySrc = new CameraFrame[r_srcs.Count][];

            int n = 0;
            int src;

            for (src = 0; src < r_srcs.Count; ++src)
            {
                var camCount = r_srcs[src].GetInfo().CameraCount;
                sldChgPacksBySrc[src] = new CameraFrame[camCount];

                for (var cam = 0; cam < camCount; ++cam)
                {
                    sldChgPacksBySrc[src][cam] = sldChgPacks[n++];
                }
            }

            var success = new bool[r_srcs.Count];

            // Each source processes only its own slice on its own task, all with the same
            // duration.
            var tasks = r_srcs.Select((x, ind) => Task.Run(() => success[ind] = x.ProcessFrames(sldChgPacksBySrc[ind], sldChgDur))).ToArray();
            Task.WaitAll(tasks);

            return success.All(x => x);
        }

        public void StopAll()
        {
            // Stopped one after another in load order on the calling thread.
            r_srcs.ForEach(x => x.Stop());
        }

        public bool ValidateAll([CanBeNull] string captName)
        {
            // The machine name is passed as prefix only when more than one source is loaded; a
            // single source gets null.
            string prefix = r_srcs.Count > 1 ? MachineInfo.GetName(true) : null;
            var success = new bool[r_srcs.Count];

            var tasks = r_srcs.Select((x, ind) => Task.Run(() => success[ind] = x.Validate(captName, prefix))).ToArray();
            Task.WaitAll(tasks);

            return success.All(x => x);
        }

        public bool AllReady()
        {
            var ready = new bool[r_srcs.Count];

            // Readiness is polled in parallel; with no sources the result is true.
            var tasks = r_srcs.Select((x, ind) => Task.Run(() => ready[ind] = x.IsReady())).ToArray();
            Task.WaitAll(tasks);

            return ready.All(x => x);
        }

        public void StartAll()
        {
            // Begin runs sequentially in load order, unlike the parallel checks above.
            r_srcs.ForEach(x => x.Begin());
        }
    }
}
