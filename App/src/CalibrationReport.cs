/*
 * Builds a calibration quality report by comparing where several calibrated cameras place the same
 * skeleton joints in one shared space. FromCalibration walks the calibration frames once and fills
 * per-joint, per-body and overall ErrorStatistics accumulators, along with a bounding box and
 * per-camera outlier counts. It finishes the accumulators and passes them to the private
 * constructor. The resulting instance grades itself through the Quality properties and renders
 * text through BuildReport. When there is no usable data, the shared empty Instance is returned
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using evveTix.Optics;
using zalleLixMath;

using SharpDX;

public sealed class CalibrationReport
{
	/// <summary>
	/// Running accumulator for distance samples. Add keeps a sum, a sum of squares and a maximum,
	/// and Finish turns these into mean and RMS in place, so Finish must be called exactly once
	/// after the last Add. For example, adding 3 and 4 gives Mean 7/2 = 3.5 and RMS sqrt(25/2) ≈
	/// 3.54.
	/// </summary>
	public sealed class ErrorStatistics
	{
		public double Mean;
		public double RootMeanSquare;
		/// <summary>
		/// Starts at zero, which works as a floor because every sample passed in is a vector length
		/// and so is never negative.
		/// </summary>
		public double Maximum;
		public int Count;

		public void Add(float a)
		{
			this.Mean += a;
			this.RootMeanSquare += a * a;

			if (a > this.Maximum)
				this.Maximum = a;

			this.Count++;
		}

		public void Finish()
		{
			this.Mean /= Count;
			this.RootMeanSquare = Math.Sqrt(this.RootMeanSquare / Count);
		}
	}

	/// <summary>
	/// Occurrences counts the frames in which this body had at least one joint seen by two or more
	/// cameras. Cameras holds the indices of the cameras that contributed to those joints.
	/// </summary>
	public sealed class BodyStatistics
	{
		public int Occurrences;
		public HashSet<int> Cameras = new HashSet<int>();
		public ErrorStatistics Errors = new ErrorStatistics();
	}

	#region Classes

	private struct JointInfo
	{
		public string Name;
		public int Id;
	}

	#endregion

	#region Class Members

	/// <summary>
	/// Empty report, returned whenever a project yields no error samples. Its FrameCount is zero
	/// and its body and joint dictionaries are null, so consumers must handle those nulls.
	/// </summary>
	public static readonly CalibrationReport Instance;

	private int frameCount;
	private ErrorStatistics overallStatistics = new ErrorStatistics();

	private int outlierCount;

	private Vector3 boundsSize;

	private Dictionary<int, BodyStatistics> bodyStatistics;

	private Dictionary<int, ErrorStatistics> jointStatistics;

	private static readonly JointInfo[] joints;

	#endregion Class Members

	#region Constructors

	private CalibrationReport()
	{
	}

	private CalibrationReport(int frameCount, ErrorStatistics overallStatistics, int outlierCount, Vector3 minBounds, Vector3 maxBounds, Dictionary<int, BodyStatistics> bodyStatistics, Dictionary<int, ErrorStatistics> jointStatistics)
	{
		this.FrameCount = frameCount;
		this.SetOverallStatistics(overallStatistics);
		this.SetOutlierCount(outlierCount);
		// When frameCount is zero the min and max vectors still hold their float.MaxValue and
		// float.MinValue seeds, so the size stays the zero vector instead of an enormous negative
		// span.
		if (frameCount > 0)
			this.SetBoundsSize(new Vector3(maxBounds.X - minBounds.X, maxBounds.Y - minBounds.Y, maxBounds.Z - minBounds.Z));

		this.SetBodyStatistics(bodyStatistics);
		this.SetJointStatistics(jointStatistics);
	}

	/// <summary>
	/// Fills the id-to-name table used by BuildReport; rows are matched by Id, so their order here
	/// does not matter.
	/// </summary>
	static CalibrationReport()
	{
		Instance = new CalibrationReport();
		joints = new JointInfo[]
		{
			new JointInfo { Name = ResourceStrings4.GetString(-194638912), Id = 0 },
			new JointInfo { Name = ResourceStrings4.GetString(-194638887), Id = 1 },
			new JointInfo { Name = ResourceStrings4.GetString(-194638894), Id = 20 },
			new JointInfo { Name = ResourceStrings4.GetString(-194638869), Id = 2 },
			new JointInfo { Name = ResourceStrings4.GetString(-194638877), Id = 3 },
			new JointInfo { Name = ResourceStrings4.GetString(-194638853), Id = 4 },
			new JointInfo { Name = ResourceStrings4.GetString(-194638860), Id = 8 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639347), Id = 5 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639354), Id = 9 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639329), Id = 6 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639320), Id = 10 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639327), Id = 7 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639301), Id = 11 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639307), Id = 21 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639281), Id = 23 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639271), Id = 22 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639278), Id = 24 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639253), Id = 12 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639259), Id = 16 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639233), Id = 13 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639224), Id = 17 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639231), Id = 14 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639206), Id = 18 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639213), Id = 15 },
			new JointInfo { Name = ResourceStrings4.GetString(-194639188), Id = 19 }
		};
	}

	#endregion Constructors

	#region Properties

	public int FrameCount
	{
		get
		{
			return this.frameCount;
		}
		private set
		{
			this.frameCount = value;
		}
	}

	public ErrorStatistics GetOverallStatistics()
	{
		return this.overallStatistics;
	}

	private void SetOverallStatistics(ErrorStatistics a)
	{
		this.overallStatistics = a;
	}

	public double MeanError
	{
		get
		{
			return this.GetOverallStatistics().Mean;
		}
	}

	public int GetOutlierCount()
	{
		return this.outlierCount;
	}

	private void SetOutlierCount(int a)
	{
		this.outlierCount = a;
	}

	/// <summary>
	/// Share of counted frames in which the worst camera missed a joint, for example 50 outliers
	/// over 200 frames gives 25.
	/// </summary>
	public double OutlierPercent
	{
		get
		{
			if (this.FrameCount <= 0)
			{
				return 0.0;
			}
			return this.GetOutlierCount() * 100.0 / FrameCount;
		}
	}

	public Vector3 GetBoundsSize()
	{
		return this.boundsSize;
	}

	private void SetBoundsSize(Vector3 a)
	{
		this.boundsSize = a;
	}

	/// <summary>
	/// Smallest side of the covered volume, so a long but flat capture area still rates poorly.
	/// </summary>
	public double MinBoundsExtent
	{
		get
		{
			return Math.Min(GetBoundsSize().X, Math.Min(GetBoundsSize().Y, GetBoundsSize().Z));
		}
	}

	public int BodyCount
	{
		get
		{
			if (this.GetBodyStatisticsById() != null)
			{
				return this.GetBodyStatisticsById().Count;
			}
			return 0;
		}
	}

	public Dictionary<int, BodyStatistics> GetBodyStatisticsById()
	{
		return this.bodyStatistics;
	}

	private void SetBodyStatistics(Dictionary<int, BodyStatistics> a)
	{
		this.bodyStatistics = a;
	}

	public Dictionary<int, ErrorStatistics> GetJointStatistics()
	{
		return this.jointStatistics;
	}

	private void SetJointStatistics(Dictionary<int, ErrorStatistics> a)
	{
		this.jointStatistics = a;
	}

	public string Report
	{
		get
		{
			return this.BuildReport();
		}
	}

	public bool HasFrames
	{
		get
		{
			return this.FrameCount != 0;
		}
	}

	/// <summary>
	/// Under 200 frames is Failed, 200 to 499 is Good, and 500 or more is Perfect.
	/// </summary>
	public MultiCameraSystemCalibrationStatistics.Quality FrameCountQuality
	{
		get
		{
			if (this.FrameCount < 200)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Failed;
			}
			if (this.FrameCount < 500)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Good;
			}
			return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
		}
	}

	public MultiCameraSystemCalibrationStatistics.Quality MeanErrorQuality
	{
		get
		{
			// The thresholds compare against the same distance units as the camera positions, so
			// Mean above 0.08 is Failed and above 0.05 is Good.
			if (this.MeanError > 0.08)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Failed;
			}
			if (this.MeanError > 0.05)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Good;
			}
			return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
		}
	}

	public MultiCameraSystemCalibrationStatistics.Quality MinExtentQuality
	{
		get
		{
			double minBoundsExtent = this.MinBoundsExtent;
			if (minBoundsExtent < 0.5)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Failed;
			}
			if (minBoundsExtent < 1.0)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Good;
			}
			return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
		}
	}

	public MultiCameraSystemCalibrationStatistics.Quality OutlierQuality
	{
		get
		{
			if (this.OutlierPercent > 60.0)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Failed;
			}
			if (this.OutlierPercent > 30.0)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Good;
			}
			return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
		}
	}

	public MultiCameraSystemCalibrationStatistics.Quality BodyCountQuality
	{
		get
		{
			if (this.BodyCount < 1)
			{
				return MultiCameraSystemCalibrationStatistics.Quality.Failed;
			}
			return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
		}
	}

	/// <summary>
	/// Folds all five ratings pairwise through Min; the result is whatever Min yields across frame
	/// count, mean error, outliers, extent and body count.
	/// </summary>
	public MultiCameraSystemCalibrationStatistics.Quality CalibrationQuality
	{
		get
		{
			MultiCameraSystemCalibrationStatistics.Quality a = this.FrameCountQuality;
			MultiCameraSystemCalibrationStatistics.Quality b = MultiCameraSystemCalibrationStatistics.Min(a, this.MeanErrorQuality);
			return MultiCameraSystemCalibrationStatistics.Min(MultiCameraSystemCalibrationStatistics.Min(b, MultiCameraSystemCalibrationStatistics.Min(this.OutlierQuality, this.MinExtentQuality)), this.BodyCountQuality);
		}
	}

	#endregion Properties

	#region Methods

	/// <summary>
	/// For each frame in the inclusive region of interest, every joint tracked by two or more
	/// cameras is moved into the shared space by each camera's pose. Each pair of those positions
	/// is then scored by their distance. A frame counts only if at least one joint produced such a
	/// pair.
	/// </summary>
	public static CalibrationReport FromCalibration(MotionProject project)
	{
		if (project != null && project.GetCalibrationFrames() != null)
		{
			int num = 0;
			ErrorStatistics overall = new ErrorStatistics();
			Dictionary<int, ErrorStatistics> dictionary = new Dictionary<int, ErrorStatistics>();
			// Per-camera count of counted frames in which that camera missed some joint; the
			// largest entry becomes the outlier count.
			int[] array = new int[project.GetCameras().Count];
			// Per-frame flag marking cameras that missed a joint, or that were the sole camera
			// tracking it.
			bool[] array2 = new bool[project.GetCameras().Count];
			Dictionary<int, BodyStatistics> dictionary2 = new Dictionary<int, BodyStatistics>();
			// Per-body flag marking cameras that contributed to a multi-camera joint in the
			// current frame.
			bool[] array3 = new bool[project.GetCameras().Count];
			// Scratch lists filled up to num2 for the current joint: the camera index, that
			// camera's slot for the body, and the transformed position.
			int[] array4 = new int[project.GetCameras().Count];
			int[] array5 = new int[project.GetCameras().Count];
			Vector3[] array6 = new Vector3[project.GetCameras().Count];
			// Bounding box seeds, chosen so the first point overwrites both ends.
			Vector3 vector = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 vector2 = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = project.RegionOfInterest.BeginFrame; i <= project.RegionOfInterest.EndFrame; i++)
			{
				evveTix.MotionCapture.Calibration.CalibrationFrame item = project.GetCalibrationFrames()[i];
				if (item.KinectSkeletonCalibrationResult != null)
				{
					bool flag = false;
					// Reset for each frame so missed-joint flags from the previous frame are not
					// counted again.
					ClearFlags(array2);
					foreach (KeyValuePair<int, evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration> keyValuePair in item.KinectSkeletonCalibrationResult.Bodies)
					{
						bool flag2 = false;
						BodyStatistics body = null;
						ClearFlags(array3);
						foreach (KeyValuePair<int, evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration> keyValuePair2 in keyValuePair.Value.Joints)
						{
							int num2 = 0;
							for (int j = 0; j < project.GetCameras().Count; j++)
							{
								if (keyValuePair2.Value.TrackingStates[j] == evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration.JointTrackingState.Tracked)
								{
									array4[num2] = j;
									// Bodies are matched across cameras by body id, and the id is
									// resolved to its slot in this camera's skeleton data;
									// FindBodyIndex throws if the id is absent.
									array5[num2] = FindBodyIndex(item.KinectSkeletonBodyIds[j], keyValuePair.Key);
									num2++;
								}
								else
								{
									array2[j] = true;
								}
							}
							if (num2 >= 2)
							{
								flag2 = true;
								flag = true;
								for (int k = 0; k < num2; k++)
								{
									int num3 = array4[k];
									array3[num3] = true;
									int num4 = array5[k];
									// The position is read in the camera's own frame. It is
									// rotated by the camera's rotation and offset by its position,
									// so all cameras' estimates land in one space.
									Vector3d vector3d = item.KinectSkeletons[num3].Bodies[num4].JointGlobalPositions[keyValuePair2.Key];
									evveTix.Optics.Camera camera = project.GetCameras()[num3];
									Vector3 vector2d = Vector3.Transform(new Vector3((float)vector3d.X, (float)vector3d.Y, (float)vector3d.Z), camera.Rotation) + camera.Position;
									array6[k] = vector2d;
								}
								// Looks the body up at most once per frame and creates its entry
								// the first time it yields a multi-camera joint.
								if (body == null && !dictionary2.TryGetValue(keyValuePair.Key, out body))
								{
									body = new BodyStatistics();
									dictionary2[keyValuePair.Key] = body;
								}
								// Every unordered pair of tracking cameras gives one sample, so
								// three cameras give (1,0), (2,0) and (2,1), which is three
								// samples per joint.
								for (int l = 1; l < num2; l++)
								{
									for (int m = 0; m < l; m++)
									{
										Vector3 point = array6[l];
										Vector3 point2 = array6[m];
										float num5 = (point2 - point).Length();
										overall.Add(num5);
										ErrorStatistics jointErrors;
										if (!dictionary.TryGetValue(keyValuePair2.Key, out jointErrors))
										{
											jointErrors = new ErrorStatistics();
											dictionary[keyValuePair2.Key] = jointErrors;
										}
										jointErrors.Add(num5);
										body.Errors.Add(num5);
										// Both points of each pair widen the bounding box, so only
										// positions taken from multi-camera joints define the
										// extent.
										UpdateRange(ref vector.X, ref vector2.X, point.X);
										UpdateRange(ref vector.X, ref vector2.X, point2.X);
										UpdateRange(ref vector.Y, ref vector2.Y, point.Y);
										UpdateRange(ref vector.Y, ref vector2.Y, point2.Y);
										UpdateRange(ref vector.Z, ref vector2.Z, point.Z);
										UpdateRange(ref vector.Z, ref vector2.Z, point2.Z);
									}
								}
							}
							else if (num2 == 1)
							{
								// A joint seen by only one camera cannot be compared, so that
								// camera is flagged as well.
								array2[array4[0]] = true;
							}
						}
						if (flag2)
						{
							body.Occurrences++;
							for (int n = 0; n < project.GetCameras().Count; n++)
							{
								if (array3[n])
								{
									body.Cameras.Add(n);
								}
							}
						}
					}
					// Outlier flags are tallied only for frames that are themselves counted, which
					// keeps OutlierPercent relative to FrameCount.
					if (flag)
					{
						num++;
						for (int num6 = 0; num6 < array.Length; num6++)
						{
							if (array2[num6])
							{
								array[num6]++;
							}
						}
					}
				}
			}
			// No pair was ever measured, so Finish would divide by zero. This early return also
			// means array.Max below always sees at least one camera.
			if (overall.Count == 0)
			{
				return Instance;
			}
			overall.Finish();
			foreach (KeyValuePair<int, BodyStatistics> keyValuePair3 in dictionary2)
			{
				keyValuePair3.Value.Errors.Finish();
			}
			foreach (KeyValuePair<int, ErrorStatistics> keyValuePair4 in dictionary)
			{
				keyValuePair4.Value.Finish();
			}
			// Passes the largest per-camera outlier tally, so one bad camera sets the outlier
			// figure for the whole report.
			return new CalibrationReport(num, overall, array.Max(), vector, vector2, dictionary2, dictionary);
		}
		return Instance;
	}

	/// <summary>
	/// The two checks are independent, so the first value after the sentinel seeds can update both
	/// min and max at once.
	/// </summary>
	private static void UpdateRange(ref float min, ref float max, float value)
	{
		float num = value;
		if (num < min)
		{
			min = value;
		}
		if (value > max)
		{
			max = value;
		}
	}

	private string BuildReport()
	{
		// Covers the empty Instance, whose dictionaries are null, as well as any report with no
		// frames.
		if (this.FrameCount == 0 || this.GetBodyStatisticsById() == null || this.GetJointStatistics() == null)
		{
			return ResourceStrings4.GetString(-194634343);
		}
		string newLine = Environment.NewLine;
		// Numbers use the invariant culture so the decimal separator does not change with the
		// machine's locale.
		string text = string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634334), new object[]
		{
			this.GetOverallStatistics().RootMeanSquare
		});
		text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634289), new object[]
		{
			this.GetOverallStatistics().Maximum
		});
		text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634260), new object[]
		{
			this.GetBoundsSize().X,
			this.GetBoundsSize().Y,
			this.GetBoundsSize().Z
		});
		text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634721), new object[]
		{
			this.GetJointStatistics().Count
		});
		text = text + newLine + newLine + ResourceStrings4.GetString(-194634714);
		// Bodies are numbered from 1 in enumeration order, and each body's own id is shown beside
		// its number.
		int num = 1;
		foreach (KeyValuePair<int, BodyStatistics> keyValuePair in this.GetBodyStatisticsById())
		{
			text = string.Concat(new string[]
			{
				text,
				newLine,
				string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634676), new object[]
				{
					num++,
					keyValuePair.Key
				})
			});
			text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634667), new object[]
			{
				keyValuePair.Value.Occurrences
			});
			text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634636), new object[]
			{
				keyValuePair.Value.Cameras.Count
			});
			text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634593), new object[]
			{
				keyValuePair.Value.Errors.Mean
			});
			text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634561), new object[]
			{
				keyValuePair.Value.Errors.RootMeanSquare
			});
			text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634530), new object[]
			{
				keyValuePair.Value.Errors.Maximum
			});
		}
		text = text + newLine + newLine + ResourceStrings4.GetString(-194634499);
		foreach (KeyValuePair<int, ErrorStatistics> keyValuePair2 in this.GetJointStatistics())
		{
			// First throws if a joint id has no row in the joints table, so every id that can
			// appear in the statistics needs an entry there.
			JointInfo experimental = joints.First((JointInfo a) => a.Id == keyValuePair2.Key);
			text = text + newLine + string.Format(ResourceStrings4.GetString(-194633980), new object[]
			{
				experimental.Name
			});
			text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634593), new object[]
			{
				keyValuePair2.Value.Mean
			});
			text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634561), new object[]
			{
				keyValuePair2.Value.RootMeanSquare
			});
			text = text + newLine + string.Format(CultureInfo.InvariantCulture, ResourceStrings4.GetString(-194634530), new object[]
			{
				keyValuePair2.Value.Maximum
			});
		}
		return text;
	}

	/// <summary>
	/// Flag arrays are reused across frames and bodies, so they must be reset before each pass.
	/// </summary>
	private static void ClearFlags(bool[] flags)
	{
		for (int i = 0; i < flags.Length; i++)
		{
			flags[i] = false;
		}
	}

	private static int FindBodyIndex(int[] bodyIds, int bodyId)
	{
		int num = Array.IndexOf(bodyIds, bodyId);
		// Array.IndexOf signals "not found" with one less than the lower bound, which is -1 for
		// these zero-based arrays.
		if (num == bodyIds.GetLowerBound(0) - 1)
		{
			throw new ApplicationException(ResourceStrings4.GetString(-194633953));
		}
		return num;
	}

	#endregion Methods
}
