/*
 * Assigns person IDs to the skeleton bodies that each camera sees across the project's region of
 * interest, and stores them in every calibration frame. Process clears old results, then
 * TrackBodies follows each camera on its own: it matches weighted body centers between frames so a
 * body keeps its ID, and it collects one ID array per camera for each frame. CorrelateBodies turns
 * those arrays into per-camera tracks and links IDs that appear together in one camera. It then
 * merges IDs from different cameras whose shared joints fit one rotation and translation closely,
 * and writes the final IDs back. Progress runs from 0 to 0.5 for tracking and from 0.5 to 1 for
 * correlation, and a false return from a progress callback stops the stage that made the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using cytaRia;
using zalleLixMath;
using zalleLixSkeletonModels;
using zalleLixSkeletonModels.Kinect2;

internal sealed class KinectBodyCorrelationTask : ObservableBase
{
    /// <summary>
    /// Supplies the project (frames, cameras, region of interest, project path) and the calibration
    /// settings that are read in the constructor.
    /// </summary>
    private MotionCaptureSession session = null;
    /// <summary>
    /// Set only through ParseDebugParams; when true, Run opens a log file and every stage writes
    /// its decisions into it.
    /// </summary>
    private bool writeLog = false;
    /// <summary>
    /// Weights for the body center in TryComputeBodyCenter. Every weight is at least 1, so one
    /// tracked joint from this table is enough to give a center. Head, neck, shoulders and the
    /// upper spine weigh most, so a few noisy hand or thumb joints move the center little.
    /// </summary>
    private static readonly JointWeight[] JointWeights = new JointWeight[31]
    {
      new JointWeight((int) K2JointId.AnkleLeft, 10f),
      new JointWeight((int) K2JointId.AnkleRight, 10f),
      new JointWeight((int) K2JointId.ElbowLeft, 10f),
      new JointWeight((int) K2JointId.ElbowRight, 10f),
      new JointWeight((int) K2JointId.FootLeft, 10f),
      new JointWeight((int) K2JointId.FootRight, 10f),
      new JointWeight((int) K2JointId.HandLeft, 10f),
      new JointWeight((int) K2JointId.HandRight, 10f),
      new JointWeight((int) K2JointId.HandTipLeft, 1f),
      new JointWeight((int) K2JointId.HandTipRight, 1f),
      new JointWeight((int) K2JointId.Head, 15f),
      new JointWeight((int) K2JointId.HipLeft, 5f),
      new JointWeight((int) K2JointId.HipRight, 5f),
      new JointWeight((int) K2JointId.KneeLeft, 10f),
      new JointWeight((int) K2JointId.KneeRight, 10f),
      new JointWeight((int) K2JointId.Neck, 15f),
      new JointWeight((int) K2JointId.ShoulderLeft, 15f),
      new JointWeight((int) K2JointId.ShoulderRight, 15f),
      new JointWeight((int) K2JointId.SpineBase, 5f),
      new JointWeight((int) K2JointId.SpineMid, 5f),
      new JointWeight((int) K2JointId.SpineShoulder, 20f),
      new JointWeight((int) K2JointId.Thumb, 1f),
      new JointWeight((int) K2JointId.ThumbLeft, 1f),
      new JointWeight((int) K2JointId.ThumbRight, 1f),
      new JointWeight((int) K2JointId.WristLeft, 5f),
      new JointWeight((int) K2JointId.WristRight, 5f),
      new JointWeight((int) K2JointId.SpineNaval, 5f),
      new JointWeight((int) K2JointId.SpinePelvis, 5f),
      new JointWeight((int) K2JointId.SpineThorax, 5f),
      new JointWeight((int) K2JointId.WaistLeft, 5f),
      new JointWeight((int) K2JointId.WaistRight, 5f)
    };
    /// <summary>
    /// Joint indices 0 to 20, in this order, whose positions ComputeFittingError pairs between two
    /// cameras' bodies for the rigid fit.
    /// </summary>
    private static readonly int[] ComparedJoints = new int[21]
    {
      6,
      7,
      8,
      9,
      0,
      1,
      2,
      3,
      4,
      5,
      10,
      11,
      12,
      13,
      14,
      15,
      16,
      17,
      18,
      19,
      20
    };
    /// <summary>
    /// Text labels for the per-joint error lines in FitRigidTransform, looked up by BodyIndex. A
    /// joint index missing here gives a default entry whose Label is null.
    /// </summary>
    private static readonly LabeledIndex[] JointLabels = new LabeledIndex[13]
    {
      new LabeledIndex("LWr", 0),
      new LabeledIndex("RWr", 1),
      new LabeledIndex("LEl", 2),
      new LabeledIndex("REl", 3),
      new LabeledIndex("LSh", 4),
      new LabeledIndex("RSh", 5),
      new LabeledIndex("LHi", 6),
      new LabeledIndex("RHi", 7),
      new LabeledIndex("LKn", 8),
      new LabeledIndex("RKn", 9),
      new LabeledIndex("LAn", 10),
      new LabeledIndex("RAn", 11, 12),
      new LabeledIndex("Head", 13)
    };

    /// <summary>
    /// Debug parameters are parsed only when extended solver mode is on; otherwise writeLog stays
    /// false and no log file is written.
    /// </summary>
    public KinectBodyCorrelationTask(MotionCaptureSession captureSession)
    {
      this.session = captureSession;
      if (!captureSession.CalibrationSettings.DebugCalibrationSolverExtendedMode)
        return;
      this.ParseDebugParams(captureSession.CalibrationSettings.DebugCalibrationSolverExtendedParams);
    }

    /// <summary>
    /// Splits the parameter string on single spaces, so consecutive spaces give empty tokens that
    /// match nothing. A token with no separator is a plain name, and a trailing '-' switches that
    /// name off, e.g. a name followed by '-' sets writeLog to false. A bare "-" stays as the name,
    /// because the length check needs more than one character.
    /// </summary>
    private void ParseDebugParams(string parameters)
    {
      foreach (string token in parameters.Split(' '))
      {
        int separator = token.IndexOf(ResourceStrings4.GetString(-194639195));
        bool enabled = true;
        string name;
        if (separator == -1)
        {
          name = token;
          if (token.Length > 1 && token[token.Length - 1] == '-')
          {
            name = token.Substring(0, token.Length - 1);
            enabled = false;
          }
        }
        else
        {
          // The name taken here ends with the separator itself, and enabled stays true whatever
          // follows it.
          name = token.Substring(0, separator + 1);
        }
        // Only one name is recognised. When a token appears more than once, the last matching
        // token decides writeLog.
        if (name == ResourceStrings4.GetString(-194633868))
          this.writeLog = enabled;
      }
    }

    public override double ComputeValue() => 1.0;

    /// <summary>
    /// Queues Run through the base class's Post instead of running the work inline.
    /// </summary>
    public override void Execute()
    {
      this.Post(new Action(this.Run));
    }

    /// <summary>
    /// An exception from any stage shows an error dialog with its message. NotifyHandlers runs
    /// afterwards in both cases, so observers hear that the task ended whether it succeeded or
    /// failed.
    /// </summary>
    private void Run()
    {
      try
      {
        // A using block accepts a null resource, so one code path serves both the logged and the
        // silent run. Disposing the writer flushes the log file to disk even when Process throws.
        using (StreamWriter writer = this.writeLog ? new StreamWriter(new FileStream(this.session.Project.ProjectPath + ResourceStrings4.GetString(-194633853), FileMode.Create)) : null)
        {
          this.Process(writer);
        }
      }
      catch (Exception ex)
      {
        MessageDialog.ShowError(ResourceStrings4.GetString(-194633816), ex.Message);
      }
      this.NotifyHandlers();
    }

    /// <summary>
    /// The progress callback is built first so that the call at 0 can check for cancellation before
    /// any frame data is cleared.
    /// </summary>
    private void Process(TextWriter log)
    {
      ProgressReporter reporter = new ProgressReporter() { Solver = this };
      // ReportAndCheckCancel is the root callback; both phase wrappers pass their scaled values
      // through it.
      reporter.ProgressCallback = new Func<double, bool>(reporter.ReportAndCheckCancel);
      if (!reporter.ProgressCallback(0.0))
        return;
      // Old IDs and calibration results are cleared before tracking. A run that is cancelled
      // part-way therefore leaves every frame's IDs null, not half-updated.
      this.ClearResults();
      // BaseProgress 0.5 makes ReportFirstPhase map tracking progress p to 0.5·p, and
      // ReportSecondPhase later map correlation progress p to 0.5 + 0.5·p.
      reporter.BaseProgress = 0.5;
      Dictionary<int, int[][]> bodyIds = this.TrackBodies(log, new Func<double, bool>(reporter.ReportFirstPhase));
      if (!this.isStopped)
        reporter.ProgressCallback(reporter.BaseProgress);
      reporter.ProgressScale = 0.5;
      // If the task was stopped during tracking, CorrelateBodies still starts, but its first
      // progress check returns false before ApplyBodyIds, so nothing is written.
      this.CorrelateBodies(bodyIds, log, new Func<double, bool>(reporter.ReportSecondPhase));
      if (this.isStopped)
        return;
      reporter.ProgressCallback(1.0);
    }

    /// <summary>
    /// Covers every calibration frame, not only the region of interest, so results from an earlier
    /// run with a wider region do not stay behind.
    /// </summary>
    private void ClearResults()
    {
      MotionProject project = this.session.Project;
      int last = project.GetCalibrationFrames().Length - 1;
      for (int index = 0; index <= last; ++index)
      {
        project.GetCalibrationFrames()[index].KinectSkeletonBodyIds = null;
        project.GetCalibrationFrames()[index].KinectSkeletonCalibrationResult = null;
      }
    }

    /// <summary>
    /// Returns, for each frame in the region whose skeleton array has one entry per camera, one ID
    /// array per camera indexed by body index. A frame that fails that check gets no dictionary
    /// entry, and a camera with a null frame gets a null array. A body without a current match
    /// holds 0.
    /// </summary>
    private Dictionary<int, int[][]> TrackBodies(TextWriter log, Func<double, bool> progress)
    {
      MotionProject project = this.session.Project;
      int beginFrame = project.RegionOfInterest.BeginFrame;
      int endFrame = project.RegionOfInterest.EndFrame;
      // Each camera keeps its own slot state across frames, so bodies are followed per camera and
      // never across cameras in this phase.
      SkeletonTrackState[] trackStates = new SkeletonTrackState[project.GetCameras().Count];
      for (int index = 0; index < trackStates.Length; ++index)
        trackStates[index] = new SkeletonTrackState();
      if (log != null)
        log.WriteLine(ResourceStrings4.GetString(-194633802));
      Dictionary<int, int[][]> bodyIds = new Dictionary<int, int[][]>();
      // One counter serves every camera, and it starts at 1. IDs are therefore unique across all
      // cameras, which MergeTracks needs when it compares IDs, and 0 can mean "no ID".
      int nextId = 1;
      for (int frameIndex = beginFrame; frameIndex <= endFrame; ++frameIndex)
      {
        K2SkeletonFrame[] kinectSkeletons = project.GetCalibrationFrames()[frameIndex].KinectSkeletons;
        // Frames with missing or incomplete skeleton data are skipped entirely. The track states
        // are not updated for them, so those frames count neither as sightings nor as misses.
        if (kinectSkeletons != null && kinectSkeletons.Length == project.GetCameras().Count)
        {
          int[][] frameIds = new int[project.GetCameras().Count][];
          for (int cameraIndex = 0; cameraIndex < project.GetCameras().Count; ++cameraIndex)
          {
            if (log != null)
              log.WriteLine(ResourceStrings4.GetString(-194633734), frameIndex, cameraIndex);
            FrameState state;
            state.Track = trackStates[cameraIndex];
            K2SkeletonFrame frame = kinectSkeletons[cameraIndex];
            if (log != null)
            {
              if (frame != null)
              {
                string line = ResourceStrings4.GetString(-194634216);
                for (int bodyIndex = 0; bodyIndex < frame.BodyCount; ++bodyIndex)
                  line += string.Format(ResourceStrings4.GetString(-194634199), frame.Bodies[bodyIndex].JointTrackingStatuses.Count<TrackingStatus>(PredicateCache.TrackingStatusPredicate ?? (PredicateCache.TrackingStatusPredicate = new Func<TrackingStatus, bool>(PredicateCache.Instance.IsTrackedStatus))));
                log.WriteLine(line);
              }
              else
                log.WriteLine(ResourceStrings4.GetString(-194634202));
            }
            // Runs before the IDs are read, so the slots already reflect this frame. A null frame
            // only raises the miss counts.
            UpdateTrackState(state.Track, frame, ref nextId, log);
            if (frame != null)
            {
              // Only slots seen in this frame (MissCount 0) hand out IDs. Slots still kept after a
              // miss point at an old body index and are skipped.
              int[] ids = new int[frame.BodyCount];
              if (state.Track.Slots != null)
              {
                foreach (SkeletonTrackState.TrackSlot slot in state.Track.Slots)
                {
                  if (slot.MissCount == 0)
                    ids[slot.BodyIndex] = slot.AssignedId;
                }
              }
              frameIds[cameraIndex] = ids;
              if (log != null)
              {
                string line = ResourceStrings4.GetString(-194634164);
                foreach (int id in ids)
                  line += string.Format(ResourceStrings4.GetString(-194549382), id);
                log.WriteLine(line + FormatReassigned(ref state));
              }
            }
            else if (log != null)
              log.WriteLine(ResourceStrings4.GetString(-194634149) + FormatReassigned(ref state));
          }
          bodyIds[frameIndex] = frameIds;
        }
        // Fraction of the region done, e.g. begin 10, end 19, frame 14 gives (14+1−10)/10 = 0.5. A
        // false return ends the loop, and the frames gathered so far are returned.
        if (!progress((frameIndex + 1 - beginFrame) / (double) (endFrame - beginFrame + 1)))
          break;
      }
      return bodyIds;
    }

    /// <summary>
    /// Updates one camera's slots for one frame. Visible bodies are matched to existing slots by
    /// center distance, matched ones inherit the slot's ID, and the rest get new IDs from nextId.
    /// Slots that lost their body survive up to three missed frames. After the call, the slots with
    /// MissCount 0 are exactly the bodies of this frame.
    /// </summary>
    private static void UpdateTrackState(
      SkeletonTrackState track,
      K2SkeletonFrame frame,
      ref int nextId,
      TextWriter log)
    {
      string indent = ResourceStrings4.GetString(-194557842);
      // A missing frame or a frame without any usable body center counts as one miss for every
      // slot.
      if (frame == null)
      {
        IncrementMissCounts(track);
      }
      else
      {
        List<BodyCenter> centers = FindBodyCenters(frame);
        if (centers.Count == 0)
        {
          IncrementMissCounts(track);
        }
        else
        {
          // On the first sighting every center opens a slot with a fresh ID; there is nothing to
          // match against yet.
          if (track.Slots == null)
          {
            SkeletonTrackState.TrackSlot[] slots = new SkeletonTrackState.TrackSlot[centers.Count];
            int index = 0;
            while (index < slots.Length)
            {
              slots[index].BodyIndex = centers[index].BodyIndex;
              slots[index].MissCount = 0;
              slots[index].Position = centers[index].Center;
              slots[index].AssignedId = nextId++;
              ++index;
            }
            track.Slots = slots;
          }
          else
          {
            // Logging only: finds the smallest distance between any two current centers and which
            // bodies they belong to, as a hint when two people stand close together.
            if (log != null)
            {
              double minDistance = double.MaxValue;
              int firstBody = -1;
              int secondBody = -1;
              for (int first = 0; first < centers.Count; ++first)
              {
                for (int second = first + 1; second < centers.Count; ++second)
                {
                  double length = (centers[first].Center - centers[second].Center).Length;
                  if (length < minDistance)
                  {
                    minDistance = length;
                    firstBody = first;
                    secondBody = second;
                  }
                }
              }
              if (firstBody != -1)
                log.WriteLine(indent + ResourceStrings4.GetString(-194634129), minDistance, centers[firstBody].BodyIndex, centers[secondBody].BodyIndex);
            }
            // Distances are measured from each slot's last seen position, so a slot that missed
            // frames is compared with where its body was last found.
            double[,] distances = ComputeDistances(track.Slots, centers);
            int[] ambiguousSlots;
            List<Tuple<int, int>> matches = MatchSlots(track.Slots, centers, distances, out ambiguousSlots, log);
            // New slots are indexed by center index, not by body index. Each slot can match at
            // most one center, so no ID is copied twice.
            SkeletonTrackState.TrackSlot[] newSlots = new SkeletonTrackState.TrackSlot[centers.Count];
            foreach (Tuple<int, int> match in matches)
            {
              int index = match.Item2;
              newSlots[index].BodyIndex = centers[index].BodyIndex;
              newSlots[index].MissCount = 0;
              newSlots[index].Position = centers[index].Center;
              newSlots[index].AssignedId = track.Slots[match.Item1].AssignedId;
            }
            for (int index = 0; index < newSlots.Length; ++index)
            {
              // AssignedId 0 marks an unfilled slot, because nextId starts at 1. Every center that
              // found no match receives a new ID here.
              if (newSlots[index].AssignedId == 0)
              {
                newSlots[index].BodyIndex = centers[index].BodyIndex;
                newSlots[index].MissCount = 0;
                newSlots[index].Position = centers[index].Center;
                newSlots[index].AssignedId = nextId++;
              }
            }
            List<SkeletonTrackState.TrackSlot> kept = new List<SkeletonTrackState.TrackSlot>();
            IndexMatcher matcher = new IndexMatcher() { Index = 0 };
            while (matcher.Index < track.Slots.Length)
            {
              // IndexMatcher.Index is advanced in this loop, so the one delegate tests each old
              // slot in turn. A slot that is neither matched nor ambiguous counts a miss and is
              // kept while MissCount ≤ 3. An ambiguous slot is never matched, and it is not kept
              // either, so it leaves the state here.
              if (!matches.Any<Tuple<int, int>>(new Func<Tuple<int, int>, bool>(matcher.MatchesIndex)) && !ambiguousSlots.Contains<int>(matcher.Index))
              {
                ++track.Slots[matcher.Index].MissCount;
                if (track.Slots[matcher.Index].MissCount <= 3)
                  kept.Add(track.Slots[matcher.Index]);
              }
              ++matcher.Index;
            }
            // Kept slots are placed after the current ones. They carry MissCount > 0, so
            // TrackBodies skips them when it builds the ID array.
            if (kept.Count > 0)
              newSlots = newSlots.Concat<SkeletonTrackState.TrackSlot>(kept).ToArray<SkeletonTrackState.TrackSlot>();
            track.Slots = newSlots;
          }
        }
      }
    }

    /// <summary>
    /// Adds one miss to each slot and removes only the slots that went past three, e.g. a slot at 3
    /// reaches 4 and is dropped while a slot at 1 stays. The filter runs only when at least one
    /// slot expired, so the array is not rebuilt without need.
    /// </summary>
    private static void IncrementMissCounts(SkeletonTrackState track)
    {
      if (track.Slots == null)
        return;
      bool expired = false;
      for (int index = 0; index < track.Slots.Length; ++index)
      {
        ++track.Slots[index].MissCount;
        if (track.Slots[index].MissCount > 3)
          expired = true;
      }
      if (!expired)
        return;
      track.Slots = track.Slots.Where<SkeletonTrackState.TrackSlot>(PredicateCache.SlotLimitPredicate ?? (PredicateCache.SlotLimitPredicate = new Func<SkeletonTrackState.TrackSlot, bool>(PredicateCache.Instance.IsSlotLimited))).ToArray<SkeletonTrackState.TrackSlot>();
    }

    /// <summary>
    /// Bodies without a usable center are left out, so the list can be shorter than BodyCount. Each
    /// entry keeps its body index so that IDs can be written back to the right body.
    /// </summary>
    private static List<BodyCenter> FindBodyCenters(K2SkeletonFrame frame)
    {
      List<BodyCenter> centers = new List<BodyCenter>();
      for (int index = 0; index < frame.BodyCount; ++index)
      {
        Vector3d center;
        if (TryComputeBodyCenter(frame.Bodies[index], out center))
          centers.Add(new BodyCenter()
          {
            BodyIndex = index,
            Center = center
          });
      }
      return centers;
    }

    /// <summary>
    /// Weighted mean of the global positions of the tracked or inferred joints in JointWeights.
    /// E.g. only the head (weight 15) at y 1.6 and the neck (weight 15) at y 1.4 give a center at y
    /// 1.5. With no such joint the total weight is 0, which is below 0.25, and the method returns
    /// false.
    /// </summary>
    private static bool TryComputeBodyCenter(K2SkeletonBody body, out Vector3d center)
    {
      float totalWeight = 0.0f;
      Vector3d sum = Vector3d.Zero;
      foreach (JointWeight jointWeight in JointWeights)
      {
        if (IsTracked(body.JointTrackingStatuses[jointWeight.JointIndex]))
        {
          sum += body.JointGlobalPositions[jointWeight.JointIndex] * jointWeight.Weight;
          totalWeight += jointWeight.Weight;
        }
      }
      if (totalWeight < 0.25)
      {
        center = Vector3d.Zero;
        return false;
      }
      // The reciprocal is computed in float and then widened to double before it scales the double
      // sum.
      center = (double) (1f / totalWeight) * sum;
      return true;
    }

    /// <summary>
    /// Euclidean distance matrix with rows for slots and columns for current centers, in the units
    /// of the joint positions; MatchSlots reads it.
    /// </summary>
    private static double[,] ComputeDistances(SkeletonTrackState.TrackSlot[] slots, List<BodyCenter> centers)
    {
      double[,] distances = new double[slots.Length, centers.Count];
      for (int slotIndex = 0; slotIndex < slots.Length; ++slotIndex)
      {
        Vector3d position = slots[slotIndex].Position;
        for (int bodyIndex = 0; bodyIndex < centers.Count; ++bodyIndex)
        {
          Vector3d offset = centers[bodyIndex].Center - position;
          double distance = offset.Length;
          distances[slotIndex, bodyIndex] = distance;
        }
      }
      return distances;
    }

    /// <summary>
    /// Matches a slot to a center only when the pairing is clear. The center must be the single one
    /// within 0.5 of the slot, the slot must be the single one within 0.5 of the center, and their
    /// distance must be below 0.3. E.g. a slot at 0.2 from center 0 and 0.8 from center 1 matches
    /// center 0. At 0.4 there is no match, the body gets a new ID, and the slot counts a miss.
    /// </summary>
    private static List<Tuple<int, int>> MatchSlots(SkeletonTrackState.TrackSlot[] slots, List<BodyCenter> centers, double[,] distances, out int[] ambiguousSlots, TextWriter log)
    {
      string indent = ResourceStrings4.GetString(-194557842);
      List<Tuple<int, int>> matches = new List<Tuple<int, int>>();
      List<int> ambiguous = new List<int>();
      bool[] slotAmbiguous = new bool[slots.Length];
      bool[] bodyAmbiguous = new bool[centers.Count];
      // First pass: a slot with two or more centers within 0.5 marks itself and all those centers
      // as ambiguous.
      for (int slotIndex = 0; slotIndex < slots.Length; ++slotIndex)
      {
        int firstBody = -1;
        int count = 0;
        for (int bodyIndex = 0; bodyIndex < centers.Count; ++bodyIndex)
        {
          if (distances[slotIndex, bodyIndex] < 0.5)
          {
            if (count == 0)
            {
              firstBody = bodyIndex;
              count = 1;
            }
            else
            {
              if (count == 1)
              {
                bodyAmbiguous[firstBody] = true;
                slotAmbiguous[slotIndex] = true;
                count = 2;
              }
              bodyAmbiguous[bodyIndex] = true;
            }
          }
        }
      }
      // Second pass: a center with two or more slots within 0.5 marks all those slots as
      // ambiguous. A center with exactly one near slot becomes a match if it was not marked in the
      // first pass and the distance is below the tighter 0.3.
      for (int bodyIndex = 0; bodyIndex < centers.Count; ++bodyIndex)
      {
        int firstSlot = -1;
        int count = 0;
        for (int slotIndex = 0; slotIndex < slots.Length; ++slotIndex)
        {
          if (distances[slotIndex, bodyIndex] < 0.5)
          {
            if (count == 0)
            {
              firstSlot = slotIndex;
              count = 1;
            }
            else
            {
              if (count == 1)
              {
                slotAmbiguous[firstSlot] = true;
                count = 2;
                if (log != null)
                  log.WriteLine(indent + ResourceStrings4.GetString(-194634086), centers[bodyIndex].BodyIndex);
              }
              slotAmbiguous[slotIndex] = true;
            }
          }
        }
        if (count == 1 && !bodyAmbiguous[bodyIndex] && distances[firstSlot, bodyIndex] < 0.3)
          matches.Add(Tuple.Create<int, int>(firstSlot, bodyIndex));
      }
      // Collects the ambiguous slots that UpdateTrackState must neither count as missed nor keep.
      for (int slotIndex = 0; slotIndex < slots.Length; ++slotIndex)
      {
        if (slotAmbiguous[slotIndex])
        {
          ambiguous.Add(slotIndex);
          if (log != null)
            log.WriteLine(indent + ResourceStrings4.GetString(-194634055), slots[slotIndex].BodyIndex);
        }
      }
      // Logging only: for each match, reports the nearest alternative center for the slot and the
      // nearest alternative slot for the center, skipping entries marked ambiguous, to show how
      // clear the choice was.
      if (log != null)
      {
        foreach (Tuple<int, int> match in matches)
        {
          int slotIndex = match.Item1;
          int bodyIndex = match.Item2;
          double distance = distances[slotIndex, bodyIndex];
          log.WriteLine(indent + ResourceStrings4.GetString(-194634044), distance, slots[slotIndex].BodyIndex, slots[slotIndex].MissCount, centers[bodyIndex].BodyIndex);
          double bestBodyDistance = double.MaxValue;
          int bestBody = -1;
          for (int other = 0; other < centers.Count; ++other)
          {
            if (!bodyAmbiguous[other] && other != bodyIndex)
            {
              double otherDistance = distances[slotIndex, other];
              if (otherDistance < bestBodyDistance)
              {
                bestBodyDistance = otherDistance;
                bestBody = other;
              }
            }
          }
          double bestSlotDistance = double.MaxValue;
          int bestSlot = -1;
          for (int other = 0; other < slots.Length; ++other)
          {
            if (!slotAmbiguous[other] && other != slotIndex)
            {
              double otherDistance = distances[other, bodyIndex];
              if (otherDistance < bestSlotDistance)
              {
                bestSlotDistance = otherDistance;
                bestSlot = other;
              }
            }
          }
          log.WriteLine(indent + ResourceStrings4.GetString(-194633988), bestBody == -1 ? ResourceStrings4.GetString(-194552189) : string.Format(ResourceStrings4.GetString(-194635491), bestBodyDistance, bestBodyDistance < 0.5 ? ResourceStrings4.GetString(-194574538) : string.Empty, slots[slotIndex].BodyIndex, slots[slotIndex].MissCount, centers[bestBody].BodyIndex), bestSlot == -1 ? ResourceStrings4.GetString(-194552189) : string.Format(ResourceStrings4.GetString(-194635491), bestSlotDistance, bestSlotDistance < 0.5 ? ResourceStrings4.GetString(-194574538) : string.Empty, slots[bestSlot].BodyIndex, slots[bestSlot].MissCount, centers[bodyIndex].BodyIndex));
        }
      }
      ambiguousSlots = ambiguous.ToArray();
      return matches;
    }

    /// <summary>
    /// Runs in three stages on its own 0 to 1 scale: building tracks (0 to 0.1), merging (0.1 to
    /// 0.9) and writing IDs (0.9 to 1). The offset and scale of StageProgress are changed between
    /// calls so that each stage maps its own 0 to 1 into its range.
    /// </summary>
    private void CorrelateBodies(
      Dictionary<int, int[][]> bodyIds,
      TextWriter log,
      Func<double, bool> progress)
    {
      StageProgress stage = new StageProgress()
      {
        Progress = progress
      };
      if (log != null)
        log.WriteLine(ResourceStrings4.GetString(-194635464));
      MotionProject project = this.session.Project;
      stage.Offset = 0.0;
      stage.Scale = 0.1;
      PersonTrack[][] tracks;
      if (!BuildTracks(out tracks, project, bodyIds, new Func<double, bool>(stage.ReportStage1)))
        return;
      IdentityGraph graph = BuildOverlapGraph(tracks);
      stage.Offset = 0.1;
      stage.Scale = 0.8;
      // MergeTracks receives the raw callback with offset and scale, because it divides its range
      // further into passes itself.
      if (!MergeTracks(tracks, graph, project, stage.Progress, stage.Offset, stage.Scale, log))
        return;
      // Offset becomes 0.9 here. A false return means the task was cancelled, so the logging and
      // the writing of IDs are skipped.
      stage.Offset += stage.Scale;
      if (!stage.Progress(stage.Offset))
        return;
      LogMergedTracks(tracks, log);
      LogRemovedBodies(graph, log);
      stage.Scale = 1.0 - stage.Offset;
      // Scale 1 − 0.9 gives the writing stage the last tenth.
      ApplyBodyIds(tracks, graph, project, bodyIds, new Func<double, bool>(stage.ReportStage2));
      stage.Progress(1.0);
    }

    /// <summary>
    /// Groups the per-frame ID arrays into one track per ID per camera. Frames are visited in
    /// ascending order, so each track's observations are sorted by frame, which TracksOverlap,
    /// MergeObservations and FindCommonFrames depend on. Bodies left at 0 are grouped too, under a
    /// track whose Id is 0.
    /// </summary>
    private static bool BuildTracks(
      out PersonTrack[][] tracks,
      MotionProject project,
      Dictionary<int, int[][]> bodyIds,
      Func<double, bool> progress)
    {
      int beginFrame = project.RegionOfInterest.BeginFrame;
      int endFrame = project.RegionOfInterest.EndFrame;
      PersonTrack[][] cameraTracks = new PersonTrack[project.GetCameras().Count][];
      for (int cameraIndex = 0; cameraIndex < project.GetCameras().Count; ++cameraIndex)
      {
        Dictionary<int, PersonTrack> tracksById = new Dictionary<int, PersonTrack>();
        for (int frameIndex = beginFrame; frameIndex <= endFrame; ++frameIndex)
        {
          K2SkeletonFrame[] kinectSkeletons = project.GetCalibrationFrames()[frameIndex].KinectSkeletons;
          int[][] frameIds;
          // Repeats the checks TrackBodies used, and also requires an entry in bodyIds, so only
          // frames that were processed there contribute.
          if (kinectSkeletons != null && kinectSkeletons.Length == project.GetCameras().Count && bodyIds.TryGetValue(frameIndex, out frameIds) && frameIds != null && frameIds.Length == project.GetCameras().Count)
          {
            int[] ids = frameIds[cameraIndex];
            if (ids != null)
            {
              for (int bodyIndex = 0; bodyIndex < ids.Length; ++bodyIndex)
              {
                int id = ids[bodyIndex];
                PersonTrack track;
                if (!tracksById.TryGetValue(id, out track))
                {
                  track = new PersonTrack(id);
                  tracksById[id] = track;
                }
                track.Observations.Add(new PersonTrack.TrackObservation(frameIndex, bodyIndex));
              }
            }
          }
        }
        cameraTracks[cameraIndex] = tracksById.Values.ToArray<PersonTrack>();
        // Checked once per finished camera. On cancellation, tracks is set to null and false is
        // returned.
        if (!progress((cameraIndex + 1) / (double) project.GetCameras().Count))
        {
          tracks = null;
          return false;
        }
      }
      tracks = cameraTracks;
      return true;
    }

    /// <summary>
    /// Links two IDs whenever their tracks share a frame in the same camera. Such IDs were seen at
    /// the same time, so they belong to different people. IdentityGraph uses these links to detect
    /// merges that would join them.
    /// </summary>
    private static IdentityGraph BuildOverlapGraph(PersonTrack[][] tracks)
    {
      IdentityGraph graph = new IdentityGraph();
      foreach (PersonTrack[] cameraTracks in tracks)
      {
        for (int index = 0; index < cameraTracks.Length - 1; ++index)
        {
          PersonTrack first = cameraTracks[index];
          for (int otherIndex = index + 1; otherIndex < cameraTracks.Length; ++otherIndex)
          {
            PersonTrack second = cameraTracks[otherIndex];
            if (TracksOverlap(first, second))
              graph.Link(first.Id, second.Id);
          }
        }
      }
      return graph;
    }

    /// <summary>
    /// Compares every pair of tracks from different cameras that both have at least 50
    /// observations. Pairs whose rigid-fit error is below 0.3 are merged under the first track's
    /// ID. Passes repeat until one pass merges nothing, so a later pass can compare tracks whose
    /// observations grew through earlier merges.
    /// </summary>
    private static bool MergeTracks(
      PersonTrack[][] tracks,
      IdentityGraph graph,
      MotionProject project,
      Func<double, bool> progress,
      double offset,
      double scale,
      TextWriter log)
    {
      int pass = 0;
      while (true)
      {
        // Pass n takes the next half of the remaining range: with offset 0.1 and scale 0.8, pass 0
        // covers 0.1 to 0.5, pass 1 covers 0.5 to 0.7 and pass 2 covers 0.7 to 0.8. The range
        // stays within offset + scale however many passes run.
        double passOffset = offset + scale * (1.0 - Math.Pow(2.0, -pass));
        double passScale = scale * Math.Pow(2.0, -pass - 1);
        bool merged = false;
        for (int cameraA = 0; cameraA < project.GetCameras().Count - 1; ++cameraA)
        {
          PersonTrack[] tracksA = tracks[cameraA];
          if (tracksA != null && tracksA.Length != 0)
          {
            for (int cameraB = cameraA + 1; cameraB < project.GetCameras().Count; ++cameraB)
            {
              PersonTrack[] tracksB = tracks[cameraB];
              if (tracksB != null && tracksB.Length != 0)
              {
                for (int indexA = 0; indexA < tracksA.Length; ++indexA)
                {
                  PersonTrack trackA = tracksA[indexA];
                  if (trackA.Observations.Count >= 50)
                  {
                    for (int indexB = 0; indexB < tracksB.Length; ++indexB)
                    {
                      PersonTrack trackB = tracksB[indexB];
                      // The ID check skips pairs that an earlier merge already joined. The costly
                      // fit runs only after the cheaper observation counts pass.
                      if (trackB.Observations.Count >= 50 && trackB.Id != trackA.Id && ComputeFittingError(cameraA, trackA, cameraB, trackB, project, log) < 0.3)
                      {
                        // Both values are read before MergeTrackIds. The merge can rename trackB
                        // to trackA's ID, and the graph may gain a self-link, which the log line
                        // reports by comparing before and after.
                        bool wasLinked = graph.ContainsId(trackA.Id);
                        int mergedId = trackB.Id;
                        // The indices are passed by reference because merging can remove tracks
                        // from the per-camera arrays; the callee shifts them to match.
                        MergeTrackIds(trackA.Id, trackB.Id, graph, tracks, cameraA, ref indexA, cameraB, ref indexB);
                        merged = true;
                        if (log != null)
                        {
                          bool isLinked = graph.ContainsId(trackA.Id);
                          log.WriteLine(ResourceStrings4.GetString(-194635424), cameraA, trackA.Id, cameraB, mergedId, isLinked ? (wasLinked ? ResourceStrings4.GetString(-194635305) : ResourceStrings4.GetString(-194635325)) : (wasLinked ? ResourceStrings4.GetString(-194635373) : ResourceStrings4.GetString(-194635366)));
                        }
                      }
                    }
                  }
                }
              }
            }
            // Reported after each first camera that has tracks, e.g. with 3 cameras after camera 0
            // in pass 0: 0.1 + 0.4·1/3 ≈ 0.233.
            if (!progress(passOffset + passScale * (cameraA + 1.0) / project.GetCameras().Count))
              return false;
          }
        }
        if (merged)
          ++pass;
        else
          break;
      }
      return true;
    }

    /// <summary>
    /// Logging only: for each final ID, walks all cameras' observations together in frame order. It
    /// prints one line per frame with the (camera, body) pairs of that ID, then the number of frame
    /// lines.
    /// </summary>
    private static void LogMergedTracks(PersonTrack[][] tracks, TextWriter log)
    {
      if (log == null)
        return;
      log.WriteLine();
      log.WriteLine(ResourceStrings4.GetString(-194634714));
      log.WriteLine();
      // Maps final ID to camera to track; after merging, one ID can own tracks in several cameras.
      Dictionary<int, Dictionary<int, PersonTrack>> tracksById = new Dictionary<int, Dictionary<int, PersonTrack>>();
      for (int camera = 0; camera < tracks.Length; ++camera)
      {
        foreach (PersonTrack track in tracks[camera])
        {
          Dictionary<int, PersonTrack> tracksByCamera;
          if (!tracksById.TryGetValue(track.Id, out tracksByCamera))
          {
            tracksByCamera = new Dictionary<int, PersonTrack>();
            tracksById[track.Id] = tracksByCamera;
          }
          tracksByCamera[camera] = track;
        }
      }
      log.WriteLine(ResourceStrings4.GetString(-194635278), tracksById.Count);
      foreach (KeyValuePair<int, Dictionary<int, PersonTrack>> entry in tracksById)
      {
        log.WriteLine(ResourceStrings4.GetString(-194635752), entry.Key);
        int[] cameras = entry.Value.Keys.ToArray<int>();
        PersonTrack[] cameraTracks = entry.Value.Values.ToArray<PersonTrack>();
        int[] positions = new int[cameraTracks.Length];
        // The walk starts at the earliest first frame over that ID's tracks; positions[] holds
        // each track's read cursor.
        int currentFrame = int.MaxValue;
        for (int index = 0; index < cameras.Length; ++index)
        {
          PersonTrack track = cameraTracks[index];
          if (track.Observations.Count != 0)
          {
            int frame = track.Observations[0].Frame;
            if (frame < currentFrame)
              currentFrame = frame;
          }
        }
        if (currentFrame != int.MaxValue)
        {
          int setCount = 0;
          // Each step takes every observation at currentFrame from each track and records the
          // smallest frame beyond it as the next step. The loop ends when no track has
          // observations left.
          while (true)
          {
            List<Tuple<int, int>> bodies = new List<Tuple<int, int>>();
            int nextFrame = int.MaxValue;
            for (int index = 0; index < cameras.Length; ++index)
            {
              PersonTrack track = cameraTracks[index];
              while (positions[index] < track.Observations.Count)
              {
                int frame = track.Observations[positions[index]].Frame;
                if (frame != currentFrame)
                {
                  if (frame < nextFrame)
                    nextFrame = frame;
                  break;
                }
                bodies.Add(Tuple.Create<int, int>(cameras[index], track.Observations[positions[index]].BodyIndex));
                ++positions[index];
              }
            }
            string line = string.Format(ResourceStrings4.GetString(-194635735), currentFrame);
            foreach (Tuple<int, int> body in bodies)
              line += string.Format(ResourceStrings4.GetString(-194635716), body.Item1, body.Item2);
            log.WriteLine(line);
            ++setCount;
            if (nextFrame != int.MaxValue)
              currentFrame = nextFrame;
            else
              break;
          }
          log.WriteLine(ResourceStrings4.GetString(-194635700), setCount);
        }
      }
    }

    /// <summary>
    /// Logs the IDs that IdentityGraph reports as self-linked. ApplyBodyIds does not write these
    /// IDs.
    /// </summary>
    private static void LogRemovedBodies(IdentityGraph graph, TextWriter log)
    {
      if (log == null)
        return;
      foreach (int id in graph.GetRootIds())
        log.WriteLine(ResourceStrings4.GetString(-194635690), id);
    }

    /// <summary>
    /// Writes each track's final ID into the per-frame arrays, then stores every array in its
    /// calibration frame. Tracks whose ID is self-linked in the graph are skipped, and their
    /// entries keep the values TrackBodies wrote.
    /// </summary>
    private static void ApplyBodyIds(
      PersonTrack[][] tracks,
      IdentityGraph graph,
      MotionProject project,
      Dictionary<int, int[][]> bodyIds,
      Func<double, bool> progress)
    {
      for (int cameraIndex = 0; cameraIndex < project.GetCameras().Count; ++cameraIndex)
      {
        foreach (PersonTrack track in tracks[cameraIndex])
        {
          // ContainsId is true only for an ID merged with an ID it was linked to, i.e. two bodies
          // seen at the same time in one camera.
          if (!graph.ContainsId(track.Id))
          {
            foreach (PersonTrack.TrackObservation observation in track.Observations)
              bodyIds[observation.Frame][cameraIndex][observation.BodyIndex] = track.Id;
          }
        }
        // On cancellation the method returns before any calibration frame is updated, so the IDs
        // cleared by Process stay null.
        if (!progress((cameraIndex + 1) / (double) project.GetCameras().Count))
          return;
      }
      foreach (KeyValuePair<int, int[][]> entry in bodyIds)
        project.GetCalibrationFrames()[entry.Key].KinectSkeletonBodyIds = entry.Value;
    }

    /// <summary>
    /// Renames sourceId to targetId everywhere. The graph is updated first. In each camera, a
    /// source track with no target track is simply renamed; otherwise its observations are merged
    /// into the target track and it is removed from the array. Each camera holds at most one track
    /// per ID, so the search stops at the first hit.
    /// </summary>
    private static void MergeTrackIds(
      int targetId,
      int sourceId,
      IdentityGraph graph,
      PersonTrack[][] tracks,
      int cameraA,
      ref int indexA,
      int cameraB,
      ref int indexB)
    {
      TrackIdMatcher matcher = new TrackIdMatcher() { TrackId = targetId };
      // Merge moves the source's links to the target. If the two were linked, the target ends up
      // linked to itself, which ContainsId and GetRootIds then report.
      graph.Merge(matcher.TrackId, sourceId);
      for (int camera = 0; camera < tracks.Length; ++camera)
      {
        PersonTrack[] cameraTracks = tracks[camera];
        if (cameraTracks != null && cameraTracks.Length != 0)
        {
          for (int index = 0; index < cameraTracks.Length; ++index)
          {
            PersonTrack sourceTrack = cameraTracks[index];
            if (sourceTrack.Id == sourceId)
            {
              Func<PersonTrack, bool> predicate;
              // The predicate is created once per call and reused for every camera searched.
              if ((predicate = matcher.IdPredicate) == null)
                predicate = matcher.IdPredicate = new Func<PersonTrack, bool>(matcher.MatchesTrackId);
              PersonTrack targetTrack = cameraTracks.FirstOrDefault<PersonTrack>(predicate);
              if (targetTrack == null)
              {
                sourceTrack.Id = matcher.TrackId;
                break;
              }
              targetTrack.Observations = MergeObservations(targetTrack.Observations, sourceTrack.Observations);
              // Removes the source track by copying the elements before and after it into a
              // shorter array that replaces tracks[camera].
              PersonTrack[] remaining = new PersonTrack[cameraTracks.Length - 1];
              Array.Copy(cameraTracks, remaining, index);
              Array.Copy(cameraTracks, index + 1, remaining, index, cameraTracks.Length - index - 1);
              tracks[camera] = remaining;
              // Shifts the caller's loop indices in that camera down by one when the removal was
              // at or before them, so the caller's ++ continues from the element that followed.
              if (cameraA == camera && indexA >= index)
                --indexA;
              if (cameraB == camera && indexB >= index)
                --indexB;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Reports whether two frame-sorted tracks share any frame. Tracks whose frame spans do not
    /// overlap are rejected at once. Otherwise two cursors advance the smaller frame, e.g. [1,3,5]
    /// and [2,4,5] step through until both read 5 and return true.
    /// </summary>
    private static bool TracksOverlap(PersonTrack first, PersonTrack second)
    {
      if (first.Observations.Count == 0 || second.Observations.Count == 0 || first.Observations[0].Frame > second.Observations[second.Observations.Count - 1].Frame || second.Observations[0].Frame > first.Observations[first.Observations.Count - 1].Frame)
        return false;
      int firstIndex = 0;
      int secondIndex = 0;
      while (true)
      {
        int firstFrame = first.Observations[firstIndex].Frame;
        int secondFrame = second.Observations[secondIndex].Frame;
        if (firstFrame == secondFrame)
          return true;
        if (firstFrame < secondFrame)
        {
          ++firstIndex;
          if (firstIndex < first.Observations.Count)
            continue;
          break;
        }
        ++secondIndex;
        if (secondIndex >= second.Observations.Count)
          break;
      }
      return false;
    }

    /// <summary>
    /// Merges two frame-sorted lists into one sorted list. An empty input returns the other list
    /// object itself, and lists whose frame spans do not overlap are joined end to end. On equal
    /// frames, all of first's observations for that frame come before second's. E.g. frames [1,2,2]
    /// and [2,3] give [1,2,2,2,3].
    /// </summary>
    private static List<PersonTrack.TrackObservation> MergeObservations(List<PersonTrack.TrackObservation> first, List<PersonTrack.TrackObservation> second)
    {
      if (first.Count == 0)
        return second;
      if (second.Count == 0)
        return first;
      if (first[first.Count - 1].Frame < second[0].Frame)
        return first.Concat<PersonTrack.TrackObservation>(second).ToList<PersonTrack.TrackObservation>();
      if (second[second.Count - 1].Frame < first[0].Frame)
        return second.Concat<PersonTrack.TrackObservation>(first).ToList<PersonTrack.TrackObservation>();
      int firstIndex = 0;
      int secondIndex = 0;
      List<PersonTrack.TrackObservation> merged = new List<PersonTrack.TrackObservation>();
      while (true)
      {
        int firstFrame = first[firstIndex].Frame;
        int secondFrame = second[secondIndex].Frame;
        if (firstFrame == secondFrame)
        {
          do
          {
            merged.Add(first[firstIndex]);
            ++firstIndex;
          }
          while (firstIndex < first.Count && first[firstIndex].Frame == firstFrame);
          // Once either list runs out, the rest of the other is appended unchanged, which keeps
          // the order because both inputs are sorted.
          if (firstIndex >= first.Count)
          {
            merged.AddRange(second.Skip<PersonTrack.TrackObservation>(secondIndex));
            return merged;
          }
          do
          {
            merged.Add(second[secondIndex]);
            ++secondIndex;
          }
          while (secondIndex < second.Count && second[secondIndex].Frame == secondFrame);
          if (secondIndex >= second.Count)
          {
            merged.AddRange(first.Skip<PersonTrack.TrackObservation>(firstIndex));
            return merged;
          }
        }
        else if (firstFrame < secondFrame)
        {
          merged.Add(first[firstIndex]);
          ++firstIndex;
          if (firstIndex >= first.Count)
          {
            merged.AddRange(second.Skip<PersonTrack.TrackObservation>(secondIndex));
            return merged;
          }
        }
        else
        {
          merged.Add(second[secondIndex]);
          ++secondIndex;
          if (secondIndex >= second.Count)
          {
            merged.AddRange(first.Skip<PersonTrack.TrackObservation>(firstIndex));
            return merged;
          }
        }
      }
    }

    /// <summary>
    /// Returns the RMS residual of the best rigid fit from camera A's joint positions to camera B's
    /// for one track pair, or 300 when there are not enough point pairs. The 300 stays far above
    /// the 0.3 merge threshold. An empty track returns 0, but MergeTracks calls this only with at
    /// least 50 observations per track.
    /// </summary>
    private static double ComputeFittingError(
      int cameraA,
      PersonTrack trackA,
      int cameraB,
      PersonTrack trackB,
      MotionProject project,
      TextWriter log)
    {
      double error = 300.0;
      if (trackA.Observations.Count == 0 || trackB.Observations.Count == 0)
        return 0.0;
      List<FramePair> pairs = FindCommonFrames(trackA, trackB);
      List<Vector3d> pointsA = new List<Vector3d>();
      List<Vector3d> pointsB = new List<Vector3d>();
      List<int> joints = new List<int>();
      foreach (FramePair pair in pairs)
      {
        K2SkeletonFrame[] kinectSkeletons = project.GetCalibrationFrames()[pair.Frame].KinectSkeletons;
        if (kinectSkeletons != null && kinectSkeletons.Length == project.GetCameras().Count)
        {
          K2SkeletonBody bodyA = kinectSkeletons[cameraA].Bodies[pair.BodyA];
          K2SkeletonBody bodyB = kinectSkeletons[cameraB].Bodies[pair.BodyB];
          // Only joints tracked or inferred in both bodies are paired, so the two point lists stay
          // aligned index by index and joints[] records which joint each pair is.
          foreach (int joint in ComparedJoints)
          {
            if (IsTracked(bodyA.JointTrackingStatuses[joint]) && IsTracked(bodyB.JointTrackingStatuses[joint]))
            {
              pointsA.Add(bodyA.JointGlobalPositions[joint]);
              pointsB.Add(bodyB.JointGlobalPositions[joint]);
              joints.Add(joint);
            }
          }
        }
      }
      // Needs more than 50 point pairs, e.g. 3 shared frames with all 21 joints give 63 pairs.
      // Below that, the 300 result keeps the pair from merging.
      if (pointsA.Count > 50)
      {
        if (log != null)
          log.WriteLine(ResourceStrings4.GetString(-194635658), cameraA, trackA.Id, cameraB, trackB.Id);
        error = FitRigidTransform(pointsA.ToArray(), pointsB.ToArray(), joints.ToArray(), log);
      }
      if (log != null)
        log.WriteLine(ResourceStrings4.GetString(-194635602), cameraA, trackA.Id, cameraB, trackB.Id, error);
      return error;
    }

    /// <summary>
    /// Pairs the body indices of the two tracks at each frame they share, using two cursors over
    /// frame-sorted observations. Both tracks must be non-empty, because the first elements are
    /// read before any check. After a match both cursors advance, so equal frames pair off in
    /// order.
    /// </summary>
    private static List<FramePair> FindCommonFrames(PersonTrack first, PersonTrack second)
    {
      int firstIndex = 0;
      int secondIndex = 0;
      List<FramePair> pairs = new List<FramePair>();
      while (true)
      {
        int firstFrame = first.Observations[firstIndex].Frame;
        int secondFrame = second.Observations[secondIndex].Frame;
        if (firstFrame != secondFrame)
        {
          if (firstFrame < secondFrame)
          {
            ++firstIndex;
            if (firstIndex < first.Observations.Count)
              continue;
            break;
          }
          ++secondIndex;
          if (secondIndex < second.Observations.Count)
            continue;
          break;
        }
        pairs.Add(new FramePair()
        {
          Frame = firstFrame,
          BodyA = first.Observations[firstIndex].BodyIndex,
          BodyB = second.Observations[secondIndex].BodyIndex
        });
        ++firstIndex;
        if (firstIndex >= first.Observations.Count || ++secondIndex >= second.Observations.Count)
          break;
      }
      return pairs;
    }

    /// <summary>
    /// Fits one rotation about a pivot plus a translation that maps pointsA onto pointsB. It
    /// returns the root-mean-square distance between each transformed A point and its B point, e.g.
    /// squared residuals 0.01 and 0.03 give √(0.04/2) ≈ 0.141.
    /// </summary>
    private static double FitRigidTransform(Vector3d[] pointsA, Vector3d[] pointsB, int[] joints, TextWriter log)
    {
      Rotation3DProblem.TranslationRotation fit = Rotation3DProblem.FindTranslationRotation(pointsA, pointsB);
      double sum = 0.0;
      // Per-joint sums are gathered only when logging, for the per-joint error lines.
      Dictionary<int, ErrorAccumulator> errors = new Dictionary<int, ErrorAccumulator>();
      for (int index = 0; index < pointsA.Length; ++index)
      {
        // Same order as the fit result describes: move to the pivot, rotate, move back, then
        // translate.
        Vector3d transformed = fit.Rotation.Rotate(pointsA[index] - fit.RotationPivot) + fit.RotationPivot + fit.Translation;
        double lengthSquared = (pointsB[index] - transformed).LengthSquared;
        sum += lengthSquared;
        if (log != null)
        {
          int joint = joints[index];
          if (!errors.ContainsKey(joint))
            errors[joint] = new ErrorAccumulator();
          ErrorAccumulator accumulator = errors[joint];
          accumulator.Count = accumulator.Count + 1;
          accumulator.SumSquaredError = accumulator.SumSquaredError + lengthSquared;
        }
      }
      if (log != null)
      {
        foreach (KeyValuePair<int, ErrorAccumulator> entry in errors)
        {
          ErrorEntryMatcher matcher = new ErrorEntryMatcher() { ErrorEntry = entry };
          // Label lookup only uses BodyIndex; a joint index with no entry in JointLabels yields a
          // default entry.
          LabeledIndex label = JointLabels.FirstOrDefault<LabeledIndex>(new Func<LabeledIndex, bool>(matcher.MatchesBodyIndex));
          double rms = Math.Sqrt(matcher.ErrorEntry.Value.SumSquaredError / matcher.ErrorEntry.Value.Count);
          log.WriteLine(ResourceStrings4.GetString(-194635579), label.Label, rms, matcher.ErrorEntry.Value.Count);
        }
        log.WriteLine(ResourceStrings4.GetString(-194635538), Math.Sqrt(sum / pointsA.Length), pointsA.Length);
      }
      return Math.Sqrt(sum / pointsA.Length);
    }

    /// <summary>
    /// Inferred joints count as tracked here, for body centers, for the fit and for the logged
    /// joint counts.
    /// </summary>
    private static bool IsTracked(TrackingStatus status)
    {
      switch (status)
      {
        case TrackingStatus.Tracked:
        case TrackingStatus.Inferred:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Logging helper: lists the ID and miss count of each slot that was not seen in this frame, or
    /// returns an empty string when there are none.
    /// </summary>
    private static string FormatReassigned(ref FrameState state)
    {
      if (state.Track.Slots != null)
      {
        string line = ResourceStrings4.GetString(-194634999);
        SkeletonTrackState.TrackSlot[] slots = state.Track.Slots;
        bool any = false;
        for (int index = 0; index < slots.Length; ++index)
        {
          if (slots[index].MissCount != 0)
          {
            line += string.Format(ResourceStrings4.GetString(-194635007), slots[index].AssignedId, slots[index].MissCount);
            any = true;
          }
        }
        if (any)
          return line;
      }
      return string.Empty;
    }

    /// <summary>
    /// Holds one per-joint error entry so that its key can be matched against JointLabels in
    /// FirstOrDefault.
    /// </summary>
    private sealed class ErrorEntryMatcher
    {
      public KeyValuePair<int, ErrorAccumulator> ErrorEntry;

      internal bool MatchesBodyIndex(LabeledIndex label) => label.BodyIndex == this.ErrorEntry.Key;
    }

    private struct JointWeight
    {
      public int JointIndex;
      public float Weight;

      public JointWeight(int jointIndex, float weight)
      {
        this.JointIndex = jointIndex;
        this.Weight = weight;
      }
    }

    /// <summary>
    /// Its Index is changed by the loop in UpdateTrackState, so one delegate tests whether any
    /// match uses the current old slot.
    /// </summary>
    private sealed class IndexMatcher
    {
      public int Index;

      internal bool MatchesIndex(Tuple<int, int> match) => match.Item1 == this.Index;
    }

    /// <summary>
    /// Maps phase-local progress into the task's overall 0 to 1 range and checks for cancellation
    /// on every report.
    /// </summary>
    private sealed class ProgressReporter
    {
      public KinectBodyCorrelationTask Solver;
      public Func<double, bool> ProgressCallback;
      public double BaseProgress;
      public double ProgressScale;

      /// <summary>
      /// A negative value skips the value update but still waits for dispatch and returns the stop
      /// state, so a caller can check for cancellation without changing the shown progress.
      /// </summary>
      internal bool ReportAndCheckCancel(double progress)
      {
        if (progress >= 0.0)
          this.Solver.onValueChanged(progress);
        this.Solver.WaitForDispatch();
        return !this.Solver.isStopped;
      }

      /// <summary>
      /// Tracking phase: p becomes BaseProgress·p, so 0 to 1 maps to 0 to 0.5.
      /// </summary>
      internal bool ReportFirstPhase(double progress) => this.ProgressCallback(this.BaseProgress * progress);

      /// <summary>
      /// Correlation phase: p becomes 0.5 + 0.5·p once ProgressScale is set in Process.
      /// </summary>
      internal bool ReportSecondPhase(double progress) => this.ProgressCallback(this.BaseProgress + this.ProgressScale * progress);
    }

    /// <summary>
    /// Undirected links between IDs that were seen at the same time in one camera. Merging rewrites
    /// links to the surviving ID, and an ID linked to itself marks a merge that joined two people
    /// seen together.
    /// </summary>
    private sealed class IdentityGraph
    {
      private Dictionary<int, HashSet<int>> links = new Dictionary<int, HashSet<int>>();

      /// <summary>
      /// Stores the link both ways, so Merge can find every neighbour through the source's own set.
      /// </summary>
      public void Link(int first, int second)
      {
        HashSet<int> linked;
        if (!this.links.TryGetValue(first, out linked))
        {
          linked = new HashSet<int>();
          this.links[first] = linked;
        }
        linked.Add(second);
        if (!this.links.TryGetValue(second, out linked))
        {
          linked = new HashSet<int>();
          this.links[second] = linked;
        }
        linked.Add(first);
      }

      /// <summary>
      /// Copies the source's neighbours into the target (or hands the target the source's set) and
      /// removes the source's entry. Every remaining reference to source is then replaced by
      /// target, e.g. linked A and B merged into A leave A linked only to itself.
      /// </summary>
      public void Merge(int target, int source)
      {
        HashSet<int> sourceLinks;
        if (!this.links.TryGetValue(source, out sourceLinks))
          return;
        HashSet<int> targetLinks;
        if (this.links.TryGetValue(target, out targetLinks))
        {
          foreach (int id in sourceLinks)
            targetLinks.Add(id);
        }
        else
          this.links[target] = sourceLinks;
        this.links.Remove(source);
        foreach (KeyValuePair<int, HashSet<int>> entry in this.links)
        {
          if (entry.Value.Contains(source))
          {
            entry.Value.Remove(source);
            entry.Value.Add(target);
          }
        }
      }

      /// <summary>
      /// IDs whose own set contains themselves, i.e. IDs that ContainsId reports.
      /// </summary>
      public int[] GetRootIds()
      {
        List<int> ids = new List<int>();
        foreach (KeyValuePair<int, HashSet<int>> entry in this.links)
        {
          if (entry.Value.Contains(entry.Key))
            ids.Add(entry.Key);
        }
        return ids.ToArray();
      }

      public bool ContainsId(int id)
      {
        HashSet<int> linked;
        return this.links.TryGetValue(id, out linked) && linked.Contains(id);
      }
    }

    /// <summary>
    /// Delegates built once on first use and kept in static fields, so the LINQ calls do not
    /// allocate a new delegate each frame.
    /// </summary>
    [Serializable]
    private sealed class PredicateCache
    {
      public static readonly PredicateCache Instance = new PredicateCache();
      public static Func<TrackingStatus, bool> TrackingStatusPredicate;
      public static Func<SkeletonTrackState.TrackSlot, bool> SlotLimitPredicate;

      internal bool IsTrackedStatus(TrackingStatus status) => KinectBodyCorrelationTask.IsTracked(status);

      /// <summary>
      /// The same three-miss limit that UpdateTrackState applies to unmatched slots.
      /// </summary>
      internal bool IsSlotLimited(SkeletonTrackState.TrackSlot slot) => slot.MissCount <= 3;
    }

    /// <summary>
    /// All observations of one ID in one camera, sorted by frame. The Id can change when
    /// MergeTrackIds renames or merges tracks.
    /// </summary>
    private sealed class PersonTrack
    {
      public List<PersonTrack.TrackObservation> Observations = new List<PersonTrack.TrackObservation>();
      public int Id;

      public PersonTrack(int id) => this.Id = id;

      public struct TrackObservation
      {
        public int Frame;
        public int BodyIndex;

        public TrackObservation(int frame, int bodyIndex)
        {
          this.Frame = frame;
          this.BodyIndex = bodyIndex;
        }
      }
    }

    /// <summary>
    /// Offset and Scale are changed between stages, so both methods map p to Offset + p·Scale for
    /// whichever range is current at the time of the call.
    /// </summary>
    private sealed class StageProgress
    {
      public Func<double, bool> Progress;
      public double Offset;
      public double Scale;

      internal bool ReportStage1(double progress) => this.Progress(this.Offset + progress * this.Scale);

      internal bool ReportStage2(double progress) => this.Progress(this.Offset + progress * this.Scale);
    }

    /// <summary>
    /// A joint label with its joint index; the three-argument form also stores a second index in
    /// OtherIndex.
    /// </summary>
    private struct LabeledIndex
    {
      public string Label;
      public int BodyIndex;
      public int OtherIndex;

      public LabeledIndex(string label, int bodyIndex)
      {
        this.Label = label;
        this.BodyIndex = bodyIndex;
        this.OtherIndex = bodyIndex;
      }

      public LabeledIndex(string label, int bodyIndex, int otherIndex)
      {
        this.Label = label;
        this.BodyIndex = bodyIndex;
        this.OtherIndex = otherIndex;
      }
    }

    /// <summary>
    /// Carries the target ID for MergeTrackIds and caches the predicate built from it.
    /// </summary>
    private sealed class TrackIdMatcher
    {
      public int TrackId;
      public Func<PersonTrack, bool> IdPredicate;

      internal bool MatchesTrackId(PersonTrack track) => track.Id == this.TrackId;
    }

    /// <summary>
    /// Wraps the camera's track state that is passed by reference to FormatReassigned.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct FrameState
    {
      public SkeletonTrackState Track;
    }

    /// <summary>
    /// One camera's tracked bodies between frames; Slots stays null until the first frame with
    /// usable centers.
    /// </summary>
    private sealed class SkeletonTrackState
    {
      public SkeletonTrackState.TrackSlot[] Slots;

      public struct TrackSlot
      {
        public int BodyIndex;
        /// <summary>
        /// Consecutive frames without a match; 0 means the slot's body is in the current frame.
        /// </summary>
        public int MissCount;
        /// <summary>
        /// 0 only in slots not yet filled in UpdateTrackState; given IDs start at 1.
        /// </summary>
        public int AssignedId;
        /// <summary>
        /// Body center when last matched; it is not updated while the slot is missing.
        /// </summary>
        public Vector3d Position;
      }
    }

    /// <summary>
    /// A usable body center together with its index in the frame's Bodies array.
    /// </summary>
    private struct BodyCenter
    {
      public Vector3d Center;
      public int BodyIndex;
    }

    /// <summary>
    /// Per-joint count and sum of squared residuals, used only for the logged per-joint RMS.
    /// </summary>
    private sealed class ErrorAccumulator
    {
      public int Count;
      public double SumSquaredError;
    }

    /// <summary>
    /// One frame that both tracks share, with each track's body index in that frame.
    /// </summary>
    private struct FramePair
    {
      public int Frame;
      public int BodyA;
      public int BodyB;
    }
}
