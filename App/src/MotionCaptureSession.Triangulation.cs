/*
 * Triangulates a 3D body pose joint by joint from per-camera 2D poses, deciding per joint which
 * camera views to trust. TriangulatePose first excludes cameras whose ray affinity disagrees with
 * the rest through SelectConsistentViews. For each joint it then unprojects every camera's 2D
 * position into a ray and picks a view set by confidence or by lowest summed pair affinity.
 * RefineJointTriangulation takes that set, greedily drops and re-adds cameras, and compares
 * reprojection error divided by a camera-pair spread score. The board's camera-enabled array is
 * overwritten per joint, and small helpers transform or scale point arrays in place and check raw
 * pose availability for a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using brideRo;

using Camera = evveTix.Optics.Camera;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    #region Методы для вычислений

    /// <summary>
    /// The caller's array is overwritten element by element.
    /// </summary>
    private void TransformPoints(Camera camera, Vector3[] points, Vector3 scale)
    {
        for (int i = 0; i < points.Length; i++)
            points[i] = TransformPoint(camera, points[i], scale);
    }

    /// <summary>
    /// A unit scale leaves the point unchanged before the camera transform.
    /// </summary>
    private Vector3 TransformPoint(Camera camera, Vector3 point)
    {
        return TransformPoint(camera, point, Vector3.One);
    }

    /// <summary>
    /// Scales component-wise first, then applies the camera Transform with TransformCoordinate,
    /// which divides by the resulting w; e.g. point (1,2,3) with scale (2,2,2) becomes (2,4,6)
    /// before transforming.
    /// </summary>
    private Vector3 TransformPoint(Camera camera, Vector3 point, Vector3 scale)
    {
        SharpDX.Vector3 scaled = VectorConversions.ToSharpDXVector3(point) * VectorConversions.ToSharpDXVector3(scale);

        return VectorConversions.ToNumericsVector3(SharpDX.Vector3.TransformCoordinate(scaled, camera.Transform));
    }

    /// <summary>
    /// Uses the stored matrix at viewIndex in cameraMatrices and overwrites the points in place;
    /// viewIndex must be within that array.
    /// </summary>
    private void TransformPointsByView(int viewIndex, Vector3[] points)
    {
        for (int i = 0; i < points.Length; i++)
            points[i] = VectorConversions.ToNumericsVector3(SharpDX.Vector3.TransformCoordinate(VectorConversions.ToSharpDXVector3(points[i]), cameraMatrices[viewIndex]));
    }

    /// <summary>
    /// A uniform factor is expanded to the same value on all three axes.
    /// </summary>
    private void ScalePoints(Vector3[] points, float scale)
    {
        ScalePoints(points, new Vector3(scale, scale, scale));
    }

    /// <summary>
    /// Component-wise product, written back in place.
    /// </summary>
    private void ScalePoints(Vector3[] points, Vector3 scale)
    {
        for (int i = 0; i < points.Length; i++)
            points[i] = points[i] * scale;
    }

    /// <summary>
    /// Returns true as soon as any camera lacks a Raw body pose in this frame, including when the
    /// frame has no Raw entry at all; false only when every camera has one, and also when there are
    /// zero cameras.
    /// </summary>
    private bool HasMissingRawPose(int frame)
    {
        //проверим, есть ли непроверенные кадры в выбранных камерах.
        for (int c = 0; c < GetCameraCount(); c++)
        {
            // The frame store is fetched inside the loop once per camera; frame must be a valid
            // index into the frames collection.
            PoseStore store = Project.GetFrames()[frame];
            PoseStore.BodyPose pose;
            if (!store.GetPoseEntries().ContainsKey(PoseStore.DnnPoseKind.Raw) ||
                !store.GetPoseEntries()[PoseStore.DnnPoseKind.Raw].TryGetBodyPose(c, out pose))
                return true;
        }
        return false;
    }

    #endregion

    #region Триангуляция

    /// <summary>
    /// Fills poseData3, or a new BodyNvar34 pose when it is null, and returns it; returns null only
    /// when every 2D pose is null. poses2 and boxes are indexed by camera. A joint gets the point
    /// and confidence from RefineJointTriangulation, or the invalid vector with zero confidence
    /// when fewer than three cameras are enabled or no point is found.
    /// </summary>
    public static PoseData3 TriangulatePose(BoardCalibrator board, PoseData2[] poses2, PoseData3[] poses3, BoundingBox?[] boxes, PoseData3 poseData3, bool rejectOutliers)
    {
        if (poseData3 == null)
            poseData3 = new PoseData3(PoseModels.BodyNvar34);

        // Если поз нет ни на одной камере, ответа нет
        if (poses2.All(p => p == null))
            return null;

        // Runs before consistency selection and ray building, so both work on the flipped 2D
        // joints of the current frame.
        FlipInconsistentJoints(poses2, poses3, board.Project.CurrentFrame);

        int cameraCount = board.Project.GetCameraCount();
        // One ray slot per camera, reused for every joint.
        Vector32[] rays = new Vector32[cameraCount];

        // Камеры, не согласующиеся с остальными
        bool[] excluded = SelectConsistentViews(board.Project, poses2);

        // The joint count comes from poseData3's confidence array, so every 2D pose must hold at
        // least that many joint positions.
        for (int j = 0; j < poseData3.JointConfidences.Length; j++)
        {
            for (int c = 0; c < cameraCount; c++)
            {
                PoseData2 p = poses2[c];

                // A camera with no 2D pose gets an empty ray and is disabled for this joint.
                if (p == null)
                {
                    rays[c] = new Vector32();
                    board.GetCameraEnabled()[c] = false;
                }
                else
                {
                    rays[c] = PointCloudMath.Unproject(VectorConversions.ToSharpDXVector2(p.JointPositionsPx[j]), board.Project.GetCameras()[c]);
                    // Enablement is recomputed per joint, but the excluded set is shared by all
                    // joints of this frame.
                    board.GetCameraEnabled()[c] = !excluded[c];
                }
            }

            TimedSample? result = null;
            // With fewer than three enabled cameras, result stays null and the joint is marked
            // invalid below.
            if (board.GetCameraEnabled().Count(on => on) >= 3)
            {
                // Built per joint from all 2D poses; it feeds the spread scores used during
                // refinement.
                Tuple<double, double>[,] pairDistances = board.GetCameraSet().BuildPairMatrix(poses2, j);
                double[] boxScales = ComputeBoxScales(board, boxes);

                // Joints in TrustedJointIndices are refined with rejectOutliers false, all others
                // with true.
                bool trusted = TrustedJointIndices.Contains(j);

                bool reliable;
                // SelectReliableViews disables low-confidence cameras directly in the board's
                // enabled array and returns a copy. When its reliability test fails,
                // ChooseViewSubset replaces that copy with a combination search over the already
                // reduced enabled array.
                bool[] selected = SelectReliableViews(board.GetCameraEnabled(), j, rays, poses2, out reliable);
                if (!reliable)
                    selected = ChooseViewSubset(board, board.GetCameraEnabled(), j, rays, poses2, boxScales);

                result = RefineJointTriangulation(board, selected, j, rays, poses2, boxScales, pairDistances, !trusted);
            }

            // A result whose Origin is null falls through to the same invalid marking as a missing
            // result.
            if (result.HasValue && result.Value.Origin.HasValue)
            {
                poseData3.JointPositionsM[j] = result.Value.Origin.Value;
                // The sample's Scale serves as the joint confidence.
                poseData3.JointConfidences[j] = result.Value.Scale;
                continue;
            }

            poseData3.JointPositionsM[j] = NumericsExtensions.InvalidVector3;
            poseData3.JointConfidences[j] = 0f;
        }

        return poseData3;
    }

    /// <summary>
    /// k holds this joint's confidence per camera and j a sorted ascending copy. reliable is true
    /// when the half-th lowest value, with half = ceil(enabled/2), is at least 0.8. The loop then
    /// walks upward from the lowest confidences and disables up to c = ceil(enabled/3) enabled
    /// cameras below 0.9. Example with 6 enabled: c=2 and half=3; sorted [0.5,0.7,0.85,...] is
    /// reliable, and the cameras at 0.5 and 0.7 are disabled. selectedCameras is mutated and a
    /// clone is returned.
    /// </summary>
    public static bool[] SelectReliableViews(bool[] selectedCameras, int jointN, Vector32[] rays, PoseData2[] poses2, out bool reliable)
    {
        JointConfidenceReader2 reader = new JointConfidenceReader2();
        reader.jointIndex = jointN;

        float[] k = poses2.Select(p => reader.GetJointConfidence(p)).ToArray();
        float[] j = (float[])k.Clone();
        Array.Sort(j);

        int c = (int)Math.Ceiling(selectedCameras.Count(s => s) / 3d);
        int half = (int)Math.Ceiling(selectedCameras.Count(s => s) / 2d);

        // half counts only enabled flags, but j holds values for every camera, including disabled
        // ones.
        reliable = half > 0 && j[half - 1] >= 0.8f;

        for (int x = 0, i = 0; i < c && x < selectedCameras.Length; x++)
        {
            float min = j[x];
            if (min < 0.9f)
            {
                // With equal confidences IndexOf always finds the first such camera. Later equal
                // values therefore hit an already disabled camera and are skipped.
                int index = Array.IndexOf(k, min);
                if (selectedCameras[index])
                {
                    i++;
                    selectedCameras[index] = false;
                }
            }
        }

        return (bool[])selectedCameras.Clone();
    }

    /// <summary>
    /// Works on a copy of the selection in three phases: top up to three cameras by confidence,
    /// greedily remove cameras, then greedily re-add left-out cameras. Returns null if fewer than
    /// three cameras are usable or no point results. Otherwise the sample carries the point, a
    /// score, the final error, the spread and the final mask.
    /// </summary>
    private static TimedSample? RefineJointTriangulation(BoardCalibrator board, bool[] selectedCameras, int jointN, Vector32[] rays,
        PoseData2[] poses2, double[] boxScales, Tuple<double, double>[,] pairDistances, bool rejectOutliers)
    {
        int count = board.Project.GetCameraCount();

        bool[] copySelected = (bool[])selectedCameras.Clone();
        // Candidates are cameras that have a 2D pose but are not selected; the re-add phase may
        // bring them back.
        bool[] candidates = new bool[count];

        int selectedCount = 0;
        for (int i = 0; i < count; i++)
        {
            if (copySelected[i])
                selectedCount++;
            else if (poses2[i] != null)
                candidates[i] = true;
        }

        // Если камер меньше трех, добавим камеры с наибольшим доверием
        if (selectedCount < 3)
        {
            float?[] confidences = new float?[count];
            for (int i = 0; i < confidences.Length; i++)
            {
                if (!copySelected[i] && poses2[i] != null)
                    confidences[i] = poses2[i].JointConfidences[jointN];
            }

            // Max ignores nulls, so once no unselected camera with a pose remains it yields null
            // and the top-up stops early.
            for (; selectedCount < 3; selectedCount++)
            {
                float? max = confidences.Max();
                if (!max.HasValue)
                    break;

                // The first camera with that exact confidence is chosen, and its slot is nulled so
                // the next pass finds the next highest.
                int index = Array.IndexOf(confidences, max);
                copySelected[index] = true;
                confidences[index] = null;
                candidates[index] = false;
            }
        }

        if (selectedCount < 3)
            return null;

        // initialError is the mean weighted reprojection error of the current subset. spread
        // scores the selected cameras' pair distances, and error over spread is the ratio every
        // trial is judged by.
        Tuple<Vector3?, double> solution = SolveSubsetTriangulation(jointN, copySelected, rays, poses2, boxScales, board.GetCameraViews(), board.Project.GetCameras().ToArray());
        double initialError = solution.Item2;
        double spread = CameraPairMetrics.ComputeSpreadScore(copySelected, pairDistances);
        Vector3? truth = solution.Item1;

        double[] error = new double[count];
        double[] spreads = new double[count];
        double[] ratios = new double[count];
        Vector3?[] vecs = new Vector3?[count];

        // Выбрасываем камеры, пока это уменьшает ошибку
        for (; initialError > 0.001f && selectedCount > 3; selectedCount--)
        {
            // Each pass tries dropping every selected camera in turn, solving without it and then
            // restoring it. Unselected cameras get MaxValue so they never win the minimum.
            for (int i = 0; i < count; i++)
            {
                if (copySelected[i])
                {
                    copySelected[i] = false;

                    solution = SolveSubsetTriangulation(jointN, copySelected, rays, poses2, boxScales, board.GetCameraViews(), board.Project.GetCameras().ToArray());
                    error[i] = solution.Item2;
                    vecs[i] = solution.Item1;
                    spreads[i] = CameraPairMetrics.ComputeSpreadScore(copySelected, pairDistances);
                    ratios[i] = error[i] / spreads[i];

                    copySelected[i] = true;
                }
                else
                {
                    error[i] = double.MaxValue;
                    ratios[i] = double.MaxValue;
                    vecs[i] = null;
                }
            }

            // index is the first camera whose removal gives the lowest ratio.
            double min = ratios.Min();
            int index = Array.IndexOf(ratios, min);

            double relativeError = initialError / spread;
            double threshold = ThresholdForInlierRatio(relativeError, selectedCount, rejectOutliers);

            // A removal is taken when relative error exceeds 0.01, or when the best ratio is below
            // threshold times relative error. Example: relative error 0.001 with 4 views and
            // rejection gives threshold 0.33/4=0.0825, so removal needs a ratio below 0.0000825.
            if (!(relativeError > 0.01f) && !(min < threshold * relativeError))
                break;

            // An accepted removal makes that trial's point, error and spread the new baseline.
            copySelected[index] = false;
            truth = vecs[index];
            initialError = error[index];
            spread = spreads[index];
        }

        // Возвращаем камеры, если с ними ошибка не растет
        int remaining = candidates.Count(on => on);
        // Each pass tries every remaining candidate separately and adopts at most one.
        while (remaining > 0)
        {
            for (int i = 0; i < count; i++)
            {
                if (candidates[i])
                {
                    copySelected[i] = true;

                    solution = SolveSubsetTriangulation(jointN, copySelected, rays, poses2, boxScales, board.GetCameraViews(), board.Project.GetCameras().ToArray());
                    error[i] = solution.Item2;
                    vecs[i] = solution.Item1;
                    spreads[i] = CameraPairMetrics.ComputeSpreadScore(copySelected, pairDistances);
                    ratios[i] = error[i] / spreads[i];

                    copySelected[i] = false;
                }
                else
                {
                    error[i] = double.MaxValue;
                    ratios[i] = double.MaxValue;
                    vecs[i] = null;
                }
            }

            double min = ratios.Min();
            // All MaxValue means no candidate is left to try.
            if (min == double.MaxValue)
                break;

            int index = Array.IndexOf(ratios, min);

            double relativeError = initialError / spread;
            double penalty = PenaltyForRejection(relativeError, selectedCount, rejectOutliers);

            // The best candidate is added if its ratio is below 0.001 or below penalty times the
            // current relative error. Example: relative error 0.0001 with 3 views and rejection
            // gives penalty 3*(4-1)=9, so it needs a ratio below 0.0009.
            if (!(min < 0.001f) && !(min < penalty * relativeError))
                break;

            copySelected[index] = true;
            candidates[index] = false;
            remaining--;
            truth = vecs[index];
            initialError = error[index];
            spread = spreads[index];
        }

        if (truth.HasValue)
        {
            // The final pair matrix is built from the triangulated point and final mask, and
            // combined with the final error to give the confidence.
            Tuple<double, double>[,] finalPairs = board.GetCameraSet().BuildPairMatrix(copySelected, truth.Value);

            float confidence = CameraPairMetrics.ComputeScore(copySelected, finalPairs, initialError);

            return new TimedSample(truth, confidence, initialError, spread, copySelected);
        }

        return null;
    }

    /// <summary>
    /// Scores every fixed-size camera combination with a ReprojectionScorer, sets the threshold to
    /// the minimum score and takes the first combination matching it. selectedCameras is
    /// overwritten with that combination before refining. The subset size is max(floor(2n/3),3)
    /// over n enabled cameras; e.g. 7 gives 4.
    /// </summary>
    public static TimedSample? TriangulateWithBestSubset(BoardCalibrator board, bool[] selectedCameras, int jointN, Vector32[] rays,
        PoseData2[] poses2, double[] boxScales, bool rejectOutliers)
    {
        ReprojectionScorer scorer = new ReprojectionScorer();
        scorer.viewer = board;
        scorer.poses2D = poses2;
        scorer.frameIndex = jointN;
        scorer.cameras = rays;
        scorer.weights = boxScales;

        int subsetSize = Math.Max((int)Math.Floor(selectedCameras.Count(on => on) * 2 / 3d), 3);

        scorer.pairDistances = scorer.viewer.GetCameraSet().BuildPairMatrix(scorer.poses2D, scorer.frameIndex);

        // Combinations are drawn from all cameras, not only enabled ones, so their number grows
        // with the binomial coefficient.
        Dictionary<int[], float> scores = BuildCombinationScores(scorer.viewer.Project.GetCameraCount(), subsetSize, scorer.ComputeError);
        scorer.threshold = scores.Min(pair => pair.Value);

        int[] best = scores.First(pair => scorer.MatchesThreshold(pair)).Key;

        for (int i = 0; i < scorer.viewer.Project.GetCameraCount(); i++)
            selectedCameras[i] = best.Contains(i);

        return RefineJointTriangulation(scorer.viewer, selectedCameras, scorer.frameIndex, scorer.cameras, scorer.poses2D, scorer.weights, scorer.pairDistances, rejectOutliers);
    }

    /// <summary>
    /// Uses the same subset-size rule. The result keeps only cameras that are both in the
    /// lowest-cost combination and have a 2D pose, so it can hold fewer than subsetSize.
    /// </summary>
    public static bool[] ChooseViewSubset(BoardCalibrator board, bool[] selectedCameras, int jointN, Vector32[] rays, PoseData2[] poses2, double[] boxScales)
    {
        int subsetSize = Math.Max((int)Math.Floor(selectedCameras.Count(on => on) * 2 / 3d), 3);

        int[] best = ChooseLowestErrorViews(board.Project, jointN, poses2, boxScales, subsetSize);

        bool[] result = new bool[board.Project.GetCameraCount()];
        for (int i = 0; i < board.Project.GetCameraCount(); i++)
        {
            if (best.Contains(i) && poses2[i] != null)
                result[i] = true;
            else
                result[i] = false;
        }

        return result;
    }

    /// <summary>
    /// Builds a symmetric cost matrix in which the diagonal and any camera without a pose cost
    /// 1000, so combinations using them score badly. Each other pair costs its ray affinity divided
    /// by the mean box scale of the two cameras. Returns the combination with the smallest summed
    /// cost.
    /// </summary>
    private static int[] ChooseLowestErrorViews(MotionProject project, int jointN, PoseData2[] poses2, double[] boxScales, int subsetSize)
    {
        int count = project.GetCameraCount();
        float[,] affinities = new float[count, count];

        for (int i = 0; i < count; i++)
        {
            if (poses2[i] == null)
            {
                // Combinations are ascending, so SumPairwiseAffinity reads only entries with row
                // below column, and these rows cover that half.
                for (int j = 0; j < count; j++)
                    affinities[i, j] = 1000f;
            }
            else
            {
                affinities[i, i] = 1000f;
                for (int j = i + 1; j < count; j++)
                {
                    if (poses2[j] == null)
                    {
                        affinities[i, j] = 1000f;
                    }
                    else
                    {
                        float value = PairAffinityForJoint(project, jointN, poses2[i], poses2[j], i, j) / (float)(0.5 * (boxScales[i] + boxScales[j]));
                        affinities[i, j] = value;
                        affinities[j, i] = value;
                    }
                }
            }
        }

        Dictionary<int[], float> scores = BuildCombinationScores(count, subsetSize, indices => SumPairwiseAffinity(indices, affinities));
        float minScore = scores.Min(pair => pair.Value);

        // Exact equality with the minimum selects the first enumerated combination that has it.
        return scores.First(pair => pair.Value == minScore).Key;
    }

    /// <summary>
    /// Keys are int arrays compared by reference, so each combination gets its own entry.
    /// </summary>
    private static Dictionary<int[], float> BuildCombinationScores(int count, int size, Func<int[], float> score)
    {
        Dictionary<int[], float> scores = new Dictionary<int[], float>();
        FillCombinationScores(score, count, size, scores, new int[size], 0, 0);
        return scores;
    }

    /// <summary>
    /// Generates ascending index combinations recursively; e.g. count 4, size 2 gives
    /// {0,1},{0,2},{0,3},{1,2},{1,3},{2,3}. Cloning on entry gives every stored key its own array,
    /// because deeper calls and later siblings overwrite slots. When size exceeds count nothing is
    /// added.
    /// </summary>
    private static void FillCombinationScores(Func<int[], float> score, int count, int size, Dictionary<int[], float> scores, int[] combination, int depth, int start)
    {
        combination = (int[])combination.Clone();

        if (depth == size)
        {
            float value = score(combination);
            scores.Add(combination, value);
            return;
        }

        for (int i = start; i < count; i++)
        {
            combination[depth] = i;
            FillCombinationScores(score, count, size, scores, combination, depth + 1, i + 1);
        }
    }

    /// <summary>
    /// Sums the cost of every unordered pair in the combination.
    /// </summary>
    private static float SumPairwiseAffinity(int[] indices, float[,] affinities)
    {
        float sum = 0f;
        for (int i = 0; i < indices.Length; i++)
        {
            for (int j = i + 1; j < indices.Length; j++)
                sum += affinities[indices[i], indices[j]];
        }
        return sum;
    }

    /// <summary>
    /// order is -log10(ratio), and a ratio of 1 or more returns 0. Otherwise the base is 0.33 or
    /// 0.1 for exactly four views (with or without rejection) and 1 for other counts, divided by
    /// 1+order. Example: ratio 0.001 with 5 views gives 1/4=0.25.
    /// </summary>
    private static double ThresholdForInlierRatio(double ratio, int viewCount, bool rejectOutliers)
    {
        double order = -Math.Log10(ratio);
        if (order <= 0d)
            return 0d;

        return (viewCount == 4 ? (rejectOutliers ? 0.33 : 0.1) : 1d) / (1d + order);
    }

    /// <summary>
    /// A ratio of 0.01 or more gives 1. Below that the result grows with order-1, times 3 or 10 for
    /// exactly three views; e.g. ratio 1e-4 with 3 views and no rejection gives 10*3=30.
    /// </summary>
    private static double PenaltyForRejection(double ratio, int viewCount, bool rejectOutliers)
    {
        double order = -Math.Log10(ratio);
        if (order <= 2d)
            return 1d;

        return (viewCount == 3 ? (rejectOutliers ? 3d : 10d) : 1d) * (order - 1d);
    }

    /// <summary>
    /// Gathers the selected cameras' views and rays in index order and solves a point from the rays
    /// with MatrixBuilder. Each selected view then reprojects the point, and its squared distance
    /// to the unprojected observed joint is divided by that camera's weight. Returns the point and
    /// the mean of these errors.
    /// </summary>
    private static Tuple<Vector3?, double> SolveSubsetTriangulation(int j, bool[] selected, Vector32[] rays, PoseData2[] poses2, double[] weights,
        TransformMatrix[] views, Camera[] cameras)
    {
        TransformMatrix[] subsetViews = new TransformMatrix[selected.Count(on => on)];
        int[] indices = new int[subsetViews.Length];
        Vector32[] subsetRays = new Vector32[subsetViews.Length];

        int g = 0;
        for (int k = 0; k < selected.Length; k++)
        {
            if (selected[k])
            {
                subsetViews[g] = views[k];
                indices[g] = k;
                subsetRays[g++] = rays[k];
            }
        }

        // Рассчитаем пространственные координаты точки.
        MatrixBuilder builder = new MatrixBuilder(subsetViews);
        Vector4Value point = builder.BuildFromArray(subsetRays, null);

        // Рассчитаем ошибку репроекции.
        double[] errors = new double[subsetRays.Length];
        for (int i = 0; i < subsetRays.Length; i++)
        {
            // Dividing by the third component gives normalized image coordinates comparable with
            // the unprojected x and y.
            ColumnVector projected = views[indices[i]] * point;
            Vector32 observed = PointCloudMath.Unproject(VectorConversions.ToSharpDXVector2(poses2[indices[i]].JointPositionsPx[j]), cameras[indices[i]]);

            double distance = Math.Pow(projected[0] / projected[2] - observed.GetX(), 2d) + Math.Pow(projected[1] / projected[2] - observed.GetY(), 2d);
            errors[i] = distance / weights[indices[i]];
        }

        return new Tuple<Vector3?, double>(point.ToProjectedVector3(), errors.Average());
    }

    /// <summary>
    /// Starts by excluding cameras without poses and computes pairwise affinities with their mean.
    /// Each step scores every remaining camera by the mean affinity among the other cameras, and
    /// excludes the lowest if it is below 0.66 of the current mean, which then becomes the new
    /// baseline. It stops when the mean is under 0.25, no camera qualifies, or after
    /// availableCount-3 steps, so at least three stay unless fewer started.
    /// </summary>
    private static bool[] SelectConsistentViews(MotionProject project, PoseData2[] poses2)
    {
        bool[] excluded = poses2.Select(pose => pose == null).ToArray();

        float[,] affinities = new float[project.GetCameraCount(), project.GetCameraCount()];
        float[] balances = new float[project.GetCameraCount()];

        float balansHelp;
        ComputePairwiseAffinities(project, poses2, excluded, affinities, out balansHelp);

        // Алгоритм выкидывает только те камеры, при убивании которых уменьшается ошибка.
        int availableCount = project.GetCameraCount() - excluded.Count(flag => flag);

        for (int step = 0; step < availableCount - 3; step++)
        {
            int availableCameras = excluded.Count(flag => !flag);

            if (balansHelp < 0.25f)
                break;

            // Массив балансов при исключении каждой камеры
            for (int x = 0; x < balances.Length; x++)
                balances[x] = 0f;

            // Для каждой камеры:
            for (int cameraIndex = 0; cameraIndex < balances.Length; cameraIndex++)
            {
                if (excluded[cameraIndex])
                {
                    balances[cameraIndex] = float.MaxValue;
                    continue;
                }

                for (int i = 0; i < balances.Length; i++)
                {
                    if (!excluded[i] && i != cameraIndex)
                    {
                        for (int j = 0; j < balances.Length; j++)
                        {
                            if (!excluded[j] && j != cameraIndex && i != j)
                                balances[cameraIndex] += affinities[i, j];
                        }
                    }
                }

                // With n available cameras the others form (n-1)(n-2) ordered pairs, each
                // symmetric value counted twice; e.g. 5 available gives 12.
                balances[cameraIndex] /= (availableCameras - 1) * (availableCameras - 2);
            }

            float gc = balances.Min();

            // Если такая камера имеется, то исключаем ее
            if (!(gc < balansHelp * 0.66f))
                break;

            // The first camera with the lowest score is excluded.
            excluded[Array.IndexOf(balances, gc)] = true;

            balansHelp = gc;
        }

        return excluded;
    }

    /// <summary>
    /// Fills symmetric affinities for pairs of usable cameras and zeroes pairs involving unusable
    /// ones. sums accumulates each camera's pair values, and a camera whose sum is zero when its
    /// row is finished gets excluded; the last camera is never checked, because the outer loop
    /// stops before it.
    /// </summary>
    private static void ComputePairwiseAffinities(MotionProject project, PoseData2[] poses2, bool[] excluded, float[,] affinities, out float balansHelp)
    {
        float[] sums = new float[project.GetCameraCount()];

        balansHelp = 0f;
        int pairCount = 0;
        for (int i = 0; i < project.GetCameraCount() - 1; i++)
        {
            // Необработанные камеры
            if (!excluded[i] && poses2[i] != null)
            {
                for (int j = i + 1; j < project.GetCameraCount(); j++)
                {
                    affinities[i, j] = 0f;
                    affinities[j, i] = 0f;

                    // Необработанные камеры
                    if (!excluded[j] && poses2[j] != null)
                    {
                        float value = JointAffinity(project, poses2, i, j);
                        balansHelp += value;
                        pairCount++;
                        sums[i] += value;
                        sums[j] += value;

                        affinities[i, j] = value;
                        affinities[j, i] = value;
                    }
                }

                if (sums[i] == 0f)
                    excluded[i] = true;
            }
        }
        // balansHelp becomes the mean over the pairs that were counted.
        balansHelp /= pairCount;
    }

    /// <summary>
    /// Uses the first joint in CorrelationJointIndices that both cameras see with confidence at
    /// least 0.6. Failing that, it uses the joint with the highest summed confidence. Returns 0
    /// when either pose is null or no joint has a positive sum.
    /// </summary>
    private static float JointAffinity(MotionProject project, PoseData2[] poses2, int index1, int index2)
    {
        PoseData2 a = poses2[index1];
        PoseData2 b = poses2[index2];

        if (a == null || b == null)
            return 0f;

        foreach (var j in CorrelationJointIndices)
        {
            if (a.JointConfidences[j] < 0.6f || b.JointConfidences[j] < 0.6f)
                continue;

            return PairAffinityForJoint(project, j, a, b, index1, index2);
        }

        int bestJoint = -1;
        {
            float bestConfidence = 0f;
            foreach (var j in CorrelationJointIndices)
            {
                float m = a.JointConfidences[j] + b.JointConfidences[j];
                if (m > bestConfidence)
                {
                    bestConfidence = m;
                    bestJoint = j;
                }
            }

            if (bestJoint >= 0)
                return PairAffinityForJoint(project, bestJoint, a, b, index1, index2);
        }

        return 0f;
    }

    /// <summary>
    /// Returns the absolute scalar triple product of the unit baseline and the two unit rays. This
    /// is zero when the rays and the baseline are coplanar, so the rays meet, and grows as the two
    /// observations disagree.
    /// </summary>
    private static float PairAffinityForJoint(MotionProject project, int j, PoseData2 first, PoseData2 second, int index1, int index2)
    {
        // Для начала мы получим лучи для каждой камеры.
        Camera firstCamera = project.GetCameras()[index1];
        Camera secondCamera = project.GetCameras()[index2];

        // Определим лучи из камер
        SharpDX.Vector3 firstRay = ToRayDirection(first.JointPositionsPx[j], firstCamera);
        SharpDX.Vector3 secondRay = ToRayDirection(second.JointPositionsPx[j], secondCamera);

        return MathUtil2.Absolute(SharpDX.Vector3.Dot(SharpDX.Vector3.Normalize(secondCamera.Position - firstCamera.Position), SharpDX.Vector3.Cross(firstRay, secondRay)));
    }

    /// <summary>
    /// Scales the unprojected x by half the width, y by half the height and z by the negative focal
    /// length in pixels, then rotates into world space and normalizes.
    /// </summary>
    private static SharpDX.Vector3 ToRayDirection(Vector2 point, Camera c)
    {
        Vector32 unprojected = PointCloudMath.Unproject(VectorConversions.ToSharpDXVector2(point), c);
        return SharpDX.Vector3.Normalize(SharpDX.Vector3.Transform(new SharpDX.Vector3((float)unprojected.GetX() * c.ResolutionWidth / 2f,
            (float)unprojected.GetY() * c.ResolutionHeight / 2f,
            -(float)(unprojected.GetZ() * c.FocalLengthInPixels)), c.Rotation));
    }

    /// <summary>
    /// Per camera, takes the square root of the box's width fraction times its height fraction of
    /// the image; a missing box gives 0. Example: a 960x540 box in a 1920x1080 image gives
    /// sqrt(0.5*0.5)=0.5. These weights divide reprojection errors and pair affinities.
    /// </summary>
    private static double[] ComputeBoxScales(BoardCalibrator board, BoundingBox?[] boxes)
    {
        double[] areas = new double[boxes.Length];
        for (int i = 0; i < areas.Length; i++)
        {
            BoundingBox? box = boxes[i];
            if (!box.HasValue) areas[i] = 0d;
            else
                areas[i] = Math.Sqrt(box.Value.Width / (double)board.Project.GetCameras()[i].ResolutionWidth *
                    (box.Value.Height / (double)board.Project.GetCameras()[i].ResolutionHeight));
        }
        return areas;
    }

    #endregion
}
