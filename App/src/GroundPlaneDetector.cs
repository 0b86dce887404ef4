/*
 * Rescales a motion project's reconstructed 3D markers, optionally after fitting a ground plane to
 * where the heel and toe markers rest (or marker 0 when frames hold a single marker). Execute
 * posts DetectAndRescale, which stores the region of interest in beginFrame and endFrame, and
 * every later step uses those bounds. With detection on, FindStationarySegments finds runs where
 * each tracked marker holds still. FindBestPlane samples mid-frames of those runs, scores triples
 * of them as candidate planes and refits the winner on contact frames. TryDetectGroundPlane then
 * flags the chosen frame and marker pairs as ground; without a plane, scaling falls back to the
 * overall span.
 */
using evveTix.MotionCapture.Calibration;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class GroundPlaneDetector
    : ObservableBase
{
    private MotionProject project;

    private CharacterViewport viewport;

    private bool detectGroundPlane;

    /// <summary>
    /// Maps a slot (column of stationaryMask, key of stationarySegments) to the marker index inside
    /// each frame's arrays.
    /// </summary>
    private int[] markerIndices;

    /// <summary>
    /// Rows are frames offset by beginFrame and columns are slots; true marks a frame inside a
    /// stationary segment that is long enough to count.
    /// </summary>
    private bool[,] stationaryMask;

    /// <summary>
    /// Per slot, segments as (first frame, exclusive end frame) in absolute frame numbers.
    /// </summary>
    private Dictionary<int, List<Tuple<int, int>>> stationarySegments;

    private int minSegmentLength;

    private int beginFrame;

    private int endFrame;

    private Random random = new Random();

    public GroundPlaneDetector(MotionProject project, CharacterViewport viewport, bool detectGroundPlane = false)
    {
		this.project = project;
		this.viewport = viewport;
		this.detectGroundPlane = detectGroundPlane;
		// A single-marker project tracks only marker 0; otherwise the heel and toe joint indices
		// are used.
		markerIndices = ((project.GetMarkersPerFrame() == 1) ? new int[1] : MotionCaptureSession.GetHeelToeJointIndices());
		// A quarter second of frames, but at least 5: 60 fps gives 15, while 12 fps gives 3, which
		// is raised to 5.
		minSegmentLength = Math.Max((int)(project.FrameRate * 0.25), 5);
	}

	public override double ComputeValue()
    {
		return 100.0;
	}

	public override void Execute()
    {
		Post(DetectAndRescale);
	}

	private void DetectAndRescale()
    {
		// Both bounds are inclusive, and all helpers below read them, so they must be set before
		// any of them runs.
		beginFrame = project.RegionOfInterest.BeginFrame;
		endFrame = project.RegionOfInterest.EndFrame;
		if (detectGroundPlane)
		{
			// 2 / span is the factor that would bring the span to 2, and the detection thresholds
			// are expressed relative to it; for example, span 4 gives a scale of 0.5.
			float span = ReprojectionAnalyzer.ComputeSpanAlongAxis(project);
			FindStationarySegments(2f / span);
			Plane plane;
			if (TryDetectGroundPlane(out plane, 2f / span))
			{
				ReprojectionAnalyzer.ScaleToPlaneDistance(project, plane, 2f);
			}
			else
			{
				ReprojectionAnalyzer.ScaleToSpan(project, 2f);
			}
		}
		else
		{
			ReprojectionAnalyzer.ScaleToSpan(project, 2f);
		}
		// Redraw and notify only after scaling, so the viewport and handlers see the rescaled
		// data.
		viewport.NotifyStateChanged();
		viewport.DrawAndPresent();
		base.NotifyHandlers();
	}

	private void FindStationarySegments(float scale)
    {
		// This is a squared distance, so the allowed drift is 0.03 / scale; with scale 2 / span
		// that is 0.015 × span, for example 0.06 for span 4.
		float threshold = 0.0009f / (scale * scale);
		stationaryMask = new bool[endFrame - beginFrame + 1, markerIndices.Length];
		stationarySegments = new Dictionary<int, List<Tuple<int, int>>>();
		for (int slot = 0; slot < markerIndices.Length; slot++)
		{
			List<Tuple<int, int>> segments = new List<Tuple<int, int>>();
			stationarySegments.Add(slot, segments);
			int marker = markerIndices[slot];
			int start;
			// Skips to the first valid inlier frame, which anchors the first segment; if none
			// exists, start stops at endFrame and no segment forms.
			for (start = beginFrame; start < endFrame && (!project.GetCalibrationFrames()[start].MarkerPosition3DValid[marker] || !project.GetCalibrationFrames()[start].IsInlier[marker]); start++)
			{
			}
			int last = start;
			for (int frame = start + 1; frame <= endFrame; frame++)
			{
				CalibrationFrame calibrationFrame = project.GetCalibrationFrames()[frame];
				if (calibrationFrame.MarkerPosition3DValid[marker] && calibrationFrame.IsInlier[marker])
				{
					// Drift is measured from the segment's anchor frame, not from the previous
					// frame, so slow creep also ends a segment.
					if ((calibrationFrame.MarkerPosition3D[marker] - project.GetCalibrationFrames()[start].MarkerPosition3D[marker]).LengthSquared() > threshold)
					{
						if (last - start + 1 >= minSegmentLength)
						{
							// Half-open range: frames start..last, stored with end = last + 1;
							// invalid or outlier frames lying between them are marked too.
							segments.Add(new Tuple<int, int>(start, last + 1));
							for (int index = start - beginFrame; index <= last - beginFrame; index++)
							{
								stationaryMask[index, slot] = true;
							}
						}
						// The frame that moved away becomes the new anchor, and last stays behind
						// until a nearby frame follows it.
						start = frame;
					}
					else
					{
						last = frame;
					}
				}
			}
			// Closes a segment that is still open at endFrame.
			if (last - start + 1 >= minSegmentLength)
			{
				segments.Add(new Tuple<int, int>(start, last + 1));
				for (int index = start - beginFrame; index <= last - beginFrame; index++)
				{
					stationaryMask[index, slot] = true;
				}
			}
		}
	}

	private bool TryDetectGroundPlane(out Plane plane, float scale)
    {
		// Flags from an earlier run are cleared first, so a failed detection leaves none set.
		ClearGroundFlags();
		Tuple<int, int>[] contacts = FindBestPlane(out plane, scale);
		if (contacts == null)
		{
			return false;
		}
		Tuple<int, int>[] flagged = contacts;
		for (int i = 0; i < flagged.Length; i++)
		{
			Tuple<int, int> contact = flagged[i];
			// Item1 is a frame and Item2 is a marker index, not a slot.
			project.GetCalibrationFrames()[contact.Item1].IsGroundPlane[contact.Item2] = true;
		}
		return true;
	}

	private List<Tuple<int, int>> SampleCandidates()
    {
		List<Tuple<int, int>> pool = new List<Tuple<int, int>>();
		for (int slot = 0; slot < stationarySegments.Keys.Count; slot++)
		{
			int current = slot;
			pool = Enumerable.ToList(Enumerable.Concat(pool, from segment in Enumerable.Range(0, stationarySegments[current].Count)
				select Tuple.Create(current, segment)));
		}
		List<Tuple<int, int>> samples = new List<Tuple<int, int>>();
		// Draws at most 30 (slot, segment) pairs without repetition, which caps FindBestPlane at
		// 4060 triples (30 choose 3).
		while (pool.Count > 0 && samples.Count < 30)
		{
			int index = random.Next(pool.Count);
			Tuple<int, int> candidate = pool[index];
			int frame;
			FindMidFrame(candidate.Item1, candidate.Item2, out frame);
			samples.Add(Tuple.Create(candidate.Item1, frame));
			pool.RemoveAt(index);
		}
		return samples;
	}

	private Tuple<int, int>[] FindBestPlane(out Plane plane, float scale)
    {
		Tuple<int, int>[] best = new Tuple<int, int>[3];
		float bestScore = 1E+06f;
		// Area of an equilateral triangle inscribed in a circle of radius extent / 2 (3√3/4 · r²);
		// an extent of 2 gives about 1.299.
		float maxArea = (float)(Math.Pow(ComputeExtent() / 2f, 2.0) * 3.0 * Math.Sqrt(3.0) / 4.0);
		int step = 1;
		plane = new Plane(Vector3.UnitY, 0f);
		// The weight grows with region length: 200 frames give 20, so an opposite share of 0.1
		// multiplies the score by 3.
		float frameWeight = 0.1f * (endFrame - beginFrame + 1);
		List<Tuple<int, int>> candidates = SampleCandidates();
		for (int i = 0; i < candidates.Count; i++)
		{
			Tuple<int, int> first = candidates[i];
			CalibrationFrame calibrationFrame = project.GetCalibrationFrames()[first.Item2];
			for (int j = i + 1; j < candidates.Count; j++)
			{
				Tuple<int, int> second = candidates[j];
				CalibrationFrame calibrationFrame2 = project.GetCalibrationFrames()[second.Item2];
				for (int k = j + 1; k < candidates.Count; k++)
				{
					Tuple<int, int> third = candidates[k];
					CalibrationFrame calibrationFrame3 = project.GetCalibrationFrames()[third.Item2];
					Vector3 vector = calibrationFrame.MarkerPosition3D[markerIndices[first.Item1]];
					Vector3 vector2 = calibrationFrame2.MarkerPosition3D[markerIndices[second.Item1]];
					Vector3 vector3 = calibrationFrame3.MarkerPosition3D[markerIndices[third.Item1]];
					Plane candidatePlane = new Plane(vector, vector2, vector3);
					if (!IsWellShaped(vector, vector2, vector3))
					{
						continue;
					}
					float area = GroundPlaneFitter.TriangleArea(vector, vector2, vector3);
					// Triangles smaller than 1% of maxArea are ignored.
					if (!((double)area < 0.01 * (double)maxArea))
					{
						float opposite = ScoreOppositeDirection(candidatePlane, beginFrame, endFrame, step);
						// A share of 0.5 or more flips both the normal and D and takes the
						// complement, so the kept plane always has the smaller share.
						if (opposite >= 0.5f)
						{
							opposite = 1f - opposite;
							candidatePlane.Normal = -candidatePlane.Normal;
							candidatePlane.D = 0f - candidatePlane.D;
						}
						// Lower is better, and larger triangles and smaller shares both lower it;
						// for example, area at half of maxArea, share 0.1 and weight 20 give 0.5 ×
						// 3 = 1.5.
						float score = (maxArea - area) / maxArea * (1f + frameWeight * opposite);
						// Ties keep the earlier triple.
						if (!(score >= bestScore))
						{
							best[0] = new Tuple<int, int>(first.Item2, markerIndices[first.Item1]);
							best[1] = new Tuple<int, int>(second.Item2, markerIndices[second.Item1]);
							best[2] = new Tuple<int, int>(third.Item2, markerIndices[third.Item1]);
							bestScore = score;
							plane = candidatePlane;
						}
					}
				}
			}
		}
		// No triple passed the shape and area filters.
		if (Enumerable.Any(best, (Tuple<int, int> contact) => contact == null))
		{
			return null;
		}
		Vector3 markerPosition3D = project.GetCalibrationFrames()[best[0].Item1].MarkerPosition3D[best[0].Item2];
		Vector3 markerPosition3D2 = project.GetCalibrationFrames()[best[1].Item1].MarkerPosition3D[best[1].Item2];
		Vector3 markerPosition3D3 = project.GetCalibrationFrames()[best[2].Item1].MarkerPosition3D[best[2].Item2];
		IsWellShaped(markerPosition3D, markerPosition3D2, markerPosition3D3);
		float distance = ReprojectionAnalyzer.ComputeMaxPlaneDistance(project, plane);
		// Segments are recomputed with a scale taken from the candidate plane's maximum distance,
		// which replaces the mask built from the span.
		FindStationarySegments(2f / distance);
		// With fewer than 3 contacts there is nothing to refit, so the triple is returned with the
		// plane built from it.
		Tuple<int, int>[] contacts = CollectContactFrames(ref plane, 2f / distance);
		if (contacts.Length < 3)
		{
			return best;
		}
		// Refits, collects contacts again against the new plane and refits once more; if the
		// second collection is too short, the first contacts are returned with the once-refitted
		// plane.
		RefitPlane(contacts, ref plane);
		Tuple<int, int>[] refined = CollectContactFrames(ref plane, 2f / distance);
		if (refined.Length < 3)
		{
			return contacts;
		}
		RefitPlane(refined, ref plane);
		return refined;
	}

	private bool FindMidFrame(int slot, int segment, out int frame)
    {
		// A segment index past the end gives frame -1 and false.
		if (segment >= stationarySegments[slot].Count)
		{
			frame = -1;
			return false;
		}
		int start = stationarySegments[slot][segment].Item1;
		int end = stationarySegments[slot][segment].Item2;
		// sum is first + last and length is last - first, and the two share parity, so starting
		// offset at that parity keeps sum ± offset even; frames 10..14 (sum 24, length 4) probe
		// 12, 12, 11, 13, 10, 14.
		int sum = end + start - 1;
		int length = end - start - 1;
		int marker = markerIndices[slot];
		// Walks outward from the middle, lower candidate first; frames 10..13 (sum 23, length 3)
		// probe 11, 12, 10, 13.
		for (int offset = length & 1; offset <= length; offset += 2)
		{
			int lower = (sum - offset) / 2;
			if (project.GetCalibrationFrames()[lower].MarkerPosition3DValid[marker] && project.GetCalibrationFrames()[lower].IsInlier[marker])
			{
				frame = lower;
				return true;
			}
			int upper = (sum + offset) / 2;
			if (project.GetCalibrationFrames()[upper].MarkerPosition3DValid[marker] && project.GetCalibrationFrames()[upper].IsInlier[marker])
			{
				frame = upper;
				return true;
			}
		}
		// If no frame is a valid inlier, the last frame is used and still reported as found.
		frame = end - 1;
		return true;
	}

	private bool IsStationary(int frame, int slot)
    {
		// Takes an absolute frame, which must lie within beginFrame..endFrame.
		return stationaryMask[frame - beginFrame, slot];
	}

	private Tuple<int, int>[] CollectContactFrames(ref Plane plane, float scale)
    {
		List<Tuple<int, int>> contacts = new List<Tuple<int, int>>();
		// Heights below this count as near; with scale 2 / distance it equals 0.05 × distance.
		float tolerance = 0.1f / scale;
		for (int slot = 0; slot < markerIndices.Length; slot++)
		{
			// Each marker starts with a fresh stretch state.
			bool below = false;
			bool near = false;
			// Only negative heights can replace 0, and 1000 means no near height has been seen
			// yet.
			float lowestBelow = 0f;
			float lowestNear = 1000f;
			int belowFrame = -1;
			int nearFrame = -1;
			bool nearStationary = false;
			int marker = markerIndices[slot];
			for (int frame = beginFrame; frame <= endFrame; frame++)
			{
				CalibrationFrame calibrationFrame = project.GetCalibrationFrames()[frame];
				// Only validity is checked here, not IsInlier.
				if (!calibrationFrame.MarkerPosition3DValid[marker])
				{
					continue;
				}
				// Signed distance along the plane normal; a negative value lies on the side
				// opposite the normal.
				float height = Vector3.Dot(plane.Normal, calibrationFrame.MarkerPosition3D[marker]) + plane.D;
				if (height < 0f)
				{
					below = true;
					// Any frame below the plane sets below, but only a stationary one can become
					// the contact.
					if (height < lowestBelow && IsStationary(frame, slot))
					{
						lowestBelow = height;
						belowFrame = frame;
					}
				}
				else if (height < tolerance)
				{
					if (below)
					{
						// Once a stretch has gone below the plane, near frames no longer count
						// toward it.
						continue;
					}
					near = true;
					if (IsStationary(frame, slot))
					{
						nearStationary = true;
					}
					// The lowest near frame is kept even if it is not stationary; one stationary
					// near frame anywhere in the stretch is enough to qualify it.
					if (height < lowestNear)
					{
						lowestNear = height;
						nearFrame = frame;
					}
				}
				else
				{
					// Rising above the tolerance closes the stretch, which yields at most one
					// contact, and the below-plane candidate takes precedence.
					if (below)
					{
						if (belowFrame != -1)
						{
							contacts.Add(new Tuple<int, int>(belowFrame, markerIndices[slot]));
						}
					}
					else
					{
						if (!near)
						{
							continue;
						}
						if (nearStationary && nearFrame != -1)
						{
							contacts.Add(new Tuple<int, int>(nearFrame, markerIndices[slot]));
						}
					}
					// Resets for the next stretch; a stretch still open at endFrame is never
					// added.
					below = false;
					nearStationary = false;
					near = false;
					nearFrame = -1;
					belowFrame = -1;
					lowestNear = 1000f;
					lowestBelow = 0f;
				}
			}
		}
		return contacts.ToArray();
	}

	private void RefitPlane(Tuple<int, int>[] contacts, ref Plane plane)
    {
		IEnumerable<Vector3> points = from contact in contacts
			select project.GetCalibrationFrames()[contact.Item1].MarkerPosition3D[contact.Item2];
		// The fitted plane replaces the passed plane outright.
		plane = GroundPlaneFitter.FitPlane(project, points.ToList());
	}

	private float ScoreOppositeDirection(Plane plane, int firstFrame, int lastFrame, int step)
    {
		// Complement of the helper's direction score over firstFrame..lastFrame, sampled every
		// step frames.
		return 1f - GroundPlaneFitter.ScoreNormalDirection(plane, project.GetCalibrationFrames(), firstFrame, lastFrame, step);
	}

	private float ComputeExtent()
    {
		// Corners start inverted so that the first valid inlier point sets both of them.
		Vector3 vector = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 vector2 = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for (int frame = beginFrame; frame <= endFrame; frame++)
		{
			CalibrationFrame calibrationFrame = project.GetCalibrationFrames()[frame];
			// Every marker counts here, not just the tracked slots.
			for (int marker = 0; marker < project.GetMarkersPerFrame(); marker++)
			{
				if (calibrationFrame.MarkerPosition3DValid[marker] && calibrationFrame.IsInlier[marker])
				{
					Vector3 markerPosition3D = calibrationFrame.MarkerPosition3D[marker];
					vector.X = Math.Min(vector.X, markerPosition3D.X);
					vector.Y = Math.Min(vector.Y, markerPosition3D.Y);
					vector.Z = Math.Min(vector.Z, markerPosition3D.Z);
					vector2.X = Math.Max(vector2.X, markerPosition3D.X);
					vector2.Y = Math.Max(vector2.Y, markerPosition3D.Y);
					vector2.Z = Math.Max(vector2.Z, markerPosition3D.Z);
				}
			}
		}
		Vector3 vector3 = vector2 - vector;
		// Returns the largest side of the bounding box, not its diagonal.
		return Math.Max(vector3.X, Math.Max(vector3.Y, vector3.Z));
	}

	private void ClearGroundFlags()
    {
		// Covers every frame, not only the region of interest.
		for (int frame = 0; frame < project.GetCalibrationFrames().Length; frame++)
		{
			for (int i = 0; i < project.GetMarkersPerFrame(); i++)
			{
				project.GetCalibrationFrames()[frame].IsGroundPlane[i] = false;
			}
		}
	}

	private bool IsWellShaped(Vector3 first, Vector3 second, Vector3 third)
    {
		// Each of the three interior angles must lie strictly between 5° and 175°.
		if (!HasValidAngle(first, second, third))
		{
			return false;
		}
		if (!HasValidAngle(second, third, first))
		{
			return false;
		}
		if (!HasValidAngle(third, first, second))
		{
			return false;
		}
		return true;
	}

	private bool HasValidAngle(Vector3 corner, Vector3 second, Vector3 third)
    {
		Vector3 toSecond = corner - second;
		Vector3 toThird = corner - third;
		float angle = VectorAngles.AngleBetweenDegrees(toSecond, toThird);
		if (angle > 180f - 5f || angle < 5f)
		{
			return false;
		}
		return true;
	}
}
