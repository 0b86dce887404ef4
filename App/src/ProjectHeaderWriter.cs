/*
 * Writes a project header to a stream as a tree of tagged binary records. Each record method opens
 * a record with BinaryIoExtensions.BeginRecord, writes fields or nested records through one shared
 * BinaryWriter, and closes them with EndRecord in the reverse order of opening. Three instance
 * flags decide whether camera statistics, tracking options with gyro sensors, and clothing records
 * are emitted. Track data goes through a small TrackEntry hierarchy: WriteTracks builds one entry
 * per possible track, writes a header record for each entry the project accepts, then writes a
 * data record for each, and array-mode payloads are compressed in memory first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;
using static evveTix.MotionCapture.GyroSensor;
using evveTix.MotionCapture.Persistence;
using evveTix.Optics;
using evveTix.Video;

internal sealed partial class ProjectHeaderWriter
{
	/// <summary>
	/// Every record method writes through this one writer. The nested track entries receive it as a
	/// parameter from WriteTracks, so all records land in the same stream, in call order.
	/// </summary>
	private readonly BinaryWriter writer;
	/// <summary>
	/// When set, WriteCamera adds the statistics record tagged 9 inside each camera record. When
	/// clear, that record is absent entirely.
	/// </summary>
	private bool writeCameraStats;
	/// <summary>
	/// Gates two things: the gyro sensor records at the end of the devices record, and the five
	/// tracking and export records inside the options record. The viewport color record is written
	/// either way.
	/// </summary>
	private bool writeTrackingOptions;
	/// <summary>
	/// When set, WriteAppearance omits the clothing record tagged 16 and writes only the body
	/// measurements.
	/// </summary>
	private bool skipClothing;

	/// <summary>
	/// The writer is built with leaveOpen true, so disposing it leaves baseStream open. The caller
	/// keeps ownership of the stream. Strings are encoded with the serializer's UTF-8 encoding
	/// without a byte order mark.
	/// </summary>
	public ProjectHeaderWriter(Stream baseStream)
	{
		this.writer = new BinaryWriter(baseStream, MotionCaptureSerializer.Utf8NoBom, leaveOpen: true);
	}

	/// <summary>
	/// Passes this writer, the header and both flags to the invoker returned by ResourceLoader,
	/// together with a resource stream and a key string.
	/// </summary>
	public void Serialize(ProjectHeader header, bool calibrationDataOnly, bool factoryReferenceProject)
	{
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "fXJ;uYd(JK", new object[] { this, header, calibrationDataOnly, factoryReferenceProject });
	}

	private void WriteProjectBody(ProjectHeader header)
	{
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "Z+%0NYd(J9", new object[] { this, header });
	}

	/// <summary>
	/// A null chunk produces no record at all. Otherwise the bytes are copied unchanged into a
	/// record tagged 43, and their length is passed to BeginRecord instead of the -1 used by every
	/// other record here.
	/// </summary>
	private void WriteRawChunk(byte[] chunk)
	{
		if (chunk != null)
		{
			ChunkRef blockStart = BinaryIoExtensions.BeginRecord(this.writer, 43, chunk.Length);
			this.writer.Write(chunk, 0, chunk.Length);
			BinaryIoExtensions.EndRecord(this.writer, blockStart);
		}
	}

	/// <summary>
	/// An empty record tagged 40: only the record framing is written, with no payload.
	/// </summary>
	private void WriteEndMarker()
	{
		ChunkRef blockStart = BinaryIoExtensions.BeginRecord(this.writer, 40, -1);
		BinaryIoExtensions.EndRecord(this.writer, blockStart);
	}

	/// <summary>
	/// The field order here is the on-disk order inside record 2. It runs path, format, camera and
	/// gyro counts, frame duration, frame count, then the sync flag, and a reader must consume the
	/// fields in this same sequence.
	/// </summary>
	private void WriteVideoHeader(ProjectHeader header)
	{
		ChunkRef blockStart = BinaryIoExtensions.BeginRecord(this.writer, 2, -1);
		this.writer.Write(header.VideoFilePath);
		BinaryIoExtensions.WriteEnum<VideoFormat>(this.writer, header.VideoLayout.Format);
		this.writer.Write(header.VideoLayout.CamerasCount);
		this.writer.Write(header.VideoLayout.GyroCount);
		BinaryIoExtensions.WriteTimeSpan(this.writer, header.TimePerFrame);
		this.writer.Write(header.FramesCount);
		this.writer.Write(header.NeedToSyncVideoWithLiveTracking);
		BinaryIoExtensions.EndRecord(this.writer, blockStart);
	}

	/// <summary>
	/// Devices must be non-null because it is indexed directly. A null GyroSensors array is treated
	/// as empty, so with tracking options on, the record simply holds no gyro sub-records.
	/// </summary>
	private void WriteDevices(ProjectHeader header)
	{
		ChunkRef blockStart = BinaryIoExtensions.BeginRecord(this.writer, 3, -1);
		for (int i = 0; i < header.Devices.Length; i++)
		{
			this.WriteDevice(header.Devices[i]);
		}
		if (this.writeTrackingOptions)
		{
			// Substituting an empty array keeps the loop below from dereferencing null when a
			// project has no gyro sensors.
			GyroSensorHeader[] array = header.GyroSensors ?? new GyroSensorHeader[0];
			for (int j = 0; j < array.Length; j++)
			{
				this.WriteGyroSensor(array[j]);
			}
		}
		BinaryIoExtensions.EndRecord(this.writer, blockStart);
	}

	/// <summary>
	/// Each device becomes one record tagged 4, holding one camera record per entry in its Cameras
	/// array and nothing else.
	/// </summary>
	private void WriteDevice(MultiSensorDeviceHeader device)
	{
		ChunkRef blockStart = BinaryIoExtensions.BeginRecord(this.writer, 4, -1);
		for (int i = 0; i < device.Cameras.Length; i++)
		{
			this.WriteCamera(device.Cameras[i]);
		}
		BinaryIoExtensions.EndRecord(this.writer, blockStart);
	}

	/// <summary>
	/// A camera is a record tagged 6 holding two fixed sub-records, 7 and 8, plus an optional
	/// record 9. Record 7 carries field of view, aspect, resolution, pose, target distance and sync
	/// delay. Record 8 carries skew, principal point, K1 and K2.
	/// </summary>
	private void WriteCamera(Camera camera)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 6, -1);
		ChunkRef be2 = BinaryIoExtensions.BeginRecord(this.writer, 7, -1);
		this.writer.Write(camera.FieldOfViewInDegrees);
		this.writer.Write(camera.PixelAspectRatio);
		this.writer.Write(camera.ResolutionWidth);
		this.writer.Write(camera.ResolutionHeight);
		BinaryIoExtensions.WriteVector3(this.writer, camera.Position);
		BinaryIoExtensions.WriteQuaternion(this.writer, camera.Rotation);
		this.writer.Write(camera.TargetDistance);
		this.writer.Write(camera.SyncDelay);
		BinaryIoExtensions.EndRecord(this.writer, be2);
		ChunkRef be3 = BinaryIoExtensions.BeginRecord(this.writer, 8, -1);
		this.writer.Write(camera.Skew);
		BinaryIoExtensions.WriteVector2(this.writer, camera.PrincipalPoint);
		this.writer.Write(camera.K1);
		this.writer.Write(camera.K2);
		BinaryIoExtensions.EndRecord(this.writer, be3);
		// Stats is only read when this flag is set, so cameras without statistics can be written
		// as long as the flag is off.
		if (this.writeCameraStats)
		{
			ChunkRef be4 = BinaryIoExtensions.BeginRecord(this.writer, 9, -1);
			this.writer.Write(camera.Stats.BadMarkerPercentCalibrated);
			this.writer.Write(camera.Stats.AverageReprojectionError);
			this.writer.Write(camera.Stats.MedianReprojectionError);
			this.writer.Write(camera.Stats.BadMarkerPercentInitial);
			// CalibrationQuality is narrowed to a 16-bit value here, so it occupies two bytes in
			// the record.
			this.writer.Write((short)camera.Stats.CalibrationQuality);
			this.writer.Write(camera.Stats.RMSReprojectionError);
			this.writer.Write(camera.Stats.MaxReprojectionError);
			BinaryIoExtensions.EndRecord(this.writer, be4);
		}
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// A gyro sensor is a record tagged 5 with two sub-records. Record 10 holds the attachment and
	/// pose data, and record 11 holds display settings: prop model, color and the axes flag.
	/// </summary>
	private void WriteGyroSensor(GyroSensorHeader sensor)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 5, -1);
		ChunkRef be2 = BinaryIoExtensions.BeginRecord(this.writer, 10, -1);
		this.writer.Write(sensor.CharacterIndex);
		BinaryIoExtensions.WriteString(this.writer, sensor.AttachedToBone, true);
		// Each nullable rotation is preceded by a boolean presence flag, and the quaternion
		// follows only when the flag is true. A sensor with both rotations missing therefore
		// writes just two false bytes in their place.
		this.writer.Write(sensor.RawToWorldRotation.HasValue);
		if (sensor.RawToWorldRotation.HasValue)
		{
			BinaryIoExtensions.WriteQuaternion(this.writer, sensor.RawToWorldRotation.Value);
		}
		BinaryIoExtensions.WriteVector3(this.writer, sensor.LocalTranslation);
		this.writer.Write(sensor.SensorToBoneRotation.HasValue);
		if (sensor.SensorToBoneRotation.HasValue)
		{
			BinaryIoExtensions.WriteQuaternion(this.writer, sensor.SensorToBoneRotation.Value);
		}
		this.writer.Write(sensor.ApplyRotationToNeck);
		this.writer.Write(sensor.HeadToNeckRatio);
		BinaryIoExtensions.EndRecord(this.writer, be2);
		ChunkRef be3 = BinaryIoExtensions.BeginRecord(this.writer, 11, -1);
		BinaryIoExtensions.WriteEnum<PropVisualizerModel>(this.writer, sensor.PropModel);
		BinaryIoExtensions.WriteColor(this.writer, sensor.DisplayColor);
		this.writer.Write(sensor.ShowAxes);
		BinaryIoExtensions.EndRecord(this.writer, be3);
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// Each character gets a record 13 holding a record 17 and then its appearance record.
	/// Characters must be non-null, and so must each entry's Appearance, because both are
	/// dereferenced directly.
	/// </summary>
	private void WriteCharacters(CharacterHeader[] characters)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 12, -1);
		for (int i = 0; i < characters.Length; i++)
		{
			ChunkRef be2 = BinaryIoExtensions.BeginRecord(this.writer, 13, -1);
			ChunkRef be3 = BinaryIoExtensions.BeginRecord(this.writer, 17, -1);
			// Record 17 always carries the constant 1.0, whatever the character's data.
			this.writer.Write(1f);
			BinaryIoExtensions.EndRecord(this.writer, be3);
			this.WriteAppearance(characters[i].Appearance);
			BinaryIoExtensions.EndRecord(this.writer, be2);
		}
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// Record 14 always contains body measurement record 15. The clothing record 16 follows only
	/// when skipClothing is false, so the same appearance can be written with or without it.
	/// </summary>
	private void WriteAppearance(ActorAppearance app)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 14, -1);
		ChunkRef be2 = BinaryIoExtensions.BeginRecord(this.writer, 15, -1);
		BinaryIoExtensions.WriteEnum<Gender>(this.writer, app.Gender);
		this.writer.Write(app.Height);
		this.writer.Write(app.Weight);
		this.writer.Write(app.BodyMassIndex);
		this.writer.Write(app.ChestSize);
		this.writer.Write(app.BustSize);
		this.writer.Write(app.WaistSize);
		this.writer.Write(app.HipsSize);
		this.writer.Write(app.BellySize);
		this.writer.Write(app.HeadSizeScale);
		this.writer.Write(app.ArmsLengthScale);
		this.writer.Write(app.LegsLengthScale);
		this.writer.Write(app.ShouldersWidthScale);
		this.writer.Write(app.FeetSizeScale);
		BinaryIoExtensions.EndRecord(this.writer, be2);
		if (!this.skipClothing)
		{
			ChunkRef be3 = BinaryIoExtensions.BeginRecord(this.writer, 16, -1);
			BinaryIoExtensions.WriteEnum<ClothingModel>(this.writer, app.ClothingModel);
			BinaryIoExtensions.WriteColor(this.writer, app.ShirtColor);
			BinaryIoExtensions.WriteColor(this.writer, app.PantsColor);
			BinaryIoExtensions.WriteColor(this.writer, app.HandsColor);
			BinaryIoExtensions.WriteColor(this.writer, app.HeadColor);
			BinaryIoExtensions.WriteColor(this.writer, app.ShoesColor);
			BinaryIoExtensions.WriteColor(this.writer, app.ShoeSolesColor);
			BinaryIoExtensions.WriteColor(this.writer, app.HairColor);
			BinaryIoExtensions.WriteColor(this.writer, app.ArmsColor);
			this.writer.Write(app.ShirtLength);
			this.writer.Write(app.LongSleeveLength);
			this.writer.Write(app.ShortSleeveLength);
			BinaryIoExtensions.EndRecord(this.writer, be3);
		}
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// The light record 35 wraps a single record 21: the light position, the ambient intensity, and
	/// then a constant false boolean.
	/// </summary>
	private void WriteLight(ProjectHeader header)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 35, -1);
		ChunkRef be2 = BinaryIoExtensions.BeginRecord(this.writer, 21, -1);
		BinaryIoExtensions.WriteVector3(this.writer, header.Light.Position);
		this.writer.Write(header.Light.AmbientLightIntensity);
		this.writer.Write(value: false);
		BinaryIoExtensions.EndRecord(this.writer, be2);
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// When calibrationDataOnly is set, the region's begin time is written as zero instead of its
	/// stored value. The action and frame time span tracks written in that mode are trimmed to the
	/// region's frames, so they start at the region's first frame. RegionOfInterest must be
	/// non-null, because its Duration is read directly.
	/// </summary>
	private void WriteRegionOfInterest(ProjectHeader header, bool calibrationDataOnly)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 34, -1);
		ChunkRef be2 = BinaryIoExtensions.BeginRecord(this.writer, 20, -1);
		BinaryIoExtensions.WriteTimeSpan(this.writer, calibrationDataOnly ? TimeSpan.Zero : header.RegionOfInterest.BeginTime);
		BinaryIoExtensions.WriteTimeSpan(this.writer, header.RegionOfInterest.Duration);
		this.writer.Write(header.CurrentFrame);
		// The movement direction in degrees is appended only when present, with no presence flag
		// before it, so record 20 is simply shorter when the region has no direction.
		if (header != null && header.RegionOfInterest?.MovementDirection.HasValue == true)
		{
			this.writer.Write(header.RegionOfInterest.MovementDirection.Value.degrees);
		}
		BinaryIoExtensions.EndRecord(this.writer, be2);
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// Options record 22 holds records 23, 24, 25, 26 and 46 only under writeTrackingOptions, and
	/// always ends with background color record 27. With the flag off, the record contains just the
	/// color.
	/// </summary>
	private void WriteOptions(ProjectOptions options)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 22, -1);
		ChunkRef be2;
		ChunkRef be3;
		ChunkRef be4;
		ChunkRef be5;
		if (this.writeTrackingOptions)
		{
			be2 = BinaryIoExtensions.BeginRecord(this.writer, 23, -1);
			BinaryIoExtensions.WriteEnum<TrackingMode>(this.writer, options.FootTrackingMode);
			this.writer.Write(options.GroundCollisionsDisabled);
			BinaryIoExtensions.WriteEnum<TrackingMode>(this.writer, options.HeadTrackingMode);
			this.writer.Write(options.ShoulderTrackingEnabled);
			BinaryIoExtensions.WriteEnum<SpineTrackingOptions>(this.writer, options.SpineFlexibility);
			this.writer.Write(options.LevelOfDetail);
			BinaryIoExtensions.WriteEnum<App.Views.JointLimits.JointLimitsType>(this.writer, options.JointLimitsType);
			BinaryIoExtensions.WriteEnum<PredictionType>(this.writer, options.PredictionType);
			BinaryIoExtensions.EndRecord(this.writer, be2);
			be3 = BinaryIoExtensions.BeginRecord(this.writer, 24, -1);
			this.writer.Write(options.TrajectoryFilterPasses);
			BinaryIoExtensions.EndRecord(this.writer, be3);
			this.WriteJitterRemovalOptions(options.JitterRemovalOptions);
			be4 = BinaryIoExtensions.BeginRecord(this.writer, 26, -1);
			this.writer.Write(options.ExportTPoseEnabled);
			this.writer.Write(options.RecenterOnExportEnabled);
			this.writer.Write(options.ExportCamerasEnabled);
			this.writer.Write(options.ExportFramesPerSecond);
			// BinaryWriter.Write(string) throws on null, so a missing format name is written as an
			// empty string instead.
			this.writer.Write(options.MruExportFileFormat ?? string.Empty);
			this.writer.Write(options.ExportLoopAnimationEnabled);
			this.writer.Write(options.ExportStoreRemovedTranslationToRootEnabled);
			BinaryIoExtensions.EndRecord(this.writer, be4);
			be5 = BinaryIoExtensions.BeginRecord(this.writer, 46, -1);
			this.writer.Write(options.UseOldTrackingAlgorithm);
			this.writer.Write(options.UseGaussianCostForTracking);
			this.writer.Write(options.HandTrackingDnnEnabled);
			this.writer.Write(options.AutoRecoverWithAI);
			BinaryIoExtensions.EndRecord(this.writer, be5);
		}
		ChunkRef blockStart = BinaryIoExtensions.BeginRecord(this.writer, 27, -1);
		BinaryIoExtensions.WriteColor(this.writer, options.ViewportBackgroundColor);
		BinaryIoExtensions.EndRecord(this.writer, blockStart);
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// The six body-region values are written as record 25 in a fixed order: torso, right arm, left
	/// arm, right leg, left leg, head.
	/// </summary>
	private void WriteJitterRemovalOptions(JitterRemovalOptions options)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 25, -1);
		this.writer.Write(options.Torso);
		this.writer.Write(options.RightArm);
		this.writer.Write(options.LeftArm);
		this.writer.Write(options.RightLeg);
		this.writer.Write(options.LeftLeg);
		this.writer.Write(options.Head);
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// Calibration record 28 always contains the camera system transform record 29 and the settings
	/// record 45. The per-camera results record 30 is added only when CameraCalibrationResult is
	/// non-null, with one record 31 per result.
	/// </summary>
	private void WriteCalibration(CalibrationHeader header)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 28, -1);
		ChunkRef be2 = BinaryIoExtensions.BeginRecord(this.writer, 29, -1);
		this.writer.Write(header.CameraSystemScale);
		this.writer.Write(header.CameraSystemGroundTranslation);
		BinaryIoExtensions.WriteVector3(this.writer, header.CameraSystemGroundTranslation3);
		BinaryIoExtensions.WriteQuaternion(this.writer, header.CameraSystemGroundRotation);
		BinaryIoExtensions.WriteVector3(this.writer, header.CameraSystemTranslation);
		BinaryIoExtensions.WriteQuaternion(this.writer, header.CameraSystemRotation);
		BinaryIoExtensions.EndRecord(this.writer, be2);
		ChunkRef be3 = BinaryIoExtensions.BeginRecord(this.writer, 45, -1);
		this.writer.Write(header.CalibrationSettings.AutoAdjustFOV);
		this.writer.Write(header.CalibrationSettings.AutoDetectInitialCamera);
		BinaryIoExtensions.WriteEnum<CalibrationMarkerSize>(this.writer, header.CalibrationSettings.CalibrationMarkerSize);
		BinaryIoExtensions.WriteEnum<CalibrationMarkerSize>(this.writer, header.CalibrationSettings.CalibrationMarkerSizeUsedForDetection);
		BinaryIoExtensions.WriteEnum<CalibrationMode>(this.writer, header.CalibrationSettings.CalibrationMode);
		BinaryIoExtensions.WriteColor(this.writer, header.CalibrationSettings.MarkerColor);
		BinaryIoExtensions.WriteColor(this.writer, header.CalibrationSettings.MarkerColorUsedForDetection);
		this.writer.Write(header.CalibrationSettings.UseOldCalibrationAlgorithm);
		this.writer.Write(header.CalibrationSettings.SkeletonHeight);
		this.writer.Write(header.CalibrationSettings.SkeletonHeightToScaleFactor);
		BinaryIoExtensions.EndRecord(this.writer, be3);
		// An empty but non-null result array still produces an empty record 30. Only null omits
		// it.
		if (header.CameraCalibrationResult != null)
		{
			ChunkRef be4 = BinaryIoExtensions.BeginRecord(this.writer, 30, -1);
			for (int i = 0; i < header.CameraCalibrationResult.Length; i++)
			{
				ChunkRef be5 = BinaryIoExtensions.BeginRecord(this.writer, 31, -1);
				BinaryIoExtensions.WriteVector3(this.writer, header.CameraCalibrationResult[i].Position);
				// The rotation comes from GetRotation on each result, not from a stored field, and
				// is written as a quaternion after the position.
				BinaryIoExtensions.WriteQuaternion(this.writer, header.CameraCalibrationResult[i].GetRotation());
				BinaryIoExtensions.EndRecord(this.writer, be5);
			}
			BinaryIoExtensions.EndRecord(this.writer, be4);
		}
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// Every entry's id is the list's Count at the moment it is added, so ids are the entry's
	/// position in this list. Ids are assigned before filtering, so skipped entries leave gaps.
	/// Example with 2 calibration codes, 3 mocap codes and 2 characters: takes gets 0, calibration
	/// 1-2, character 0 gets hands 3-4, actions 5-7 and time spans 8, and character 1 gets 9, 10,
	/// 11-13 and 14.
	/// </summary>
	private void WriteTracks(ProjectHeader header, bool calibrationDataOnly)
	{
		List<TrackEntry> list = new List<TrackEntry>();
		list.Add(new TakesTrackEntry(list.Count));
		foreach (MotionCaptureSerializer.CalibrationTrackDescriptor item in Enum.GetValues(typeof(MotionCaptureSerializer.CalibrationTrackCode)).Cast<MotionCaptureSerializer.CalibrationTrackCode>().Select((MotionCaptureSerializer.CalibrationTrackCode code) => MotionCaptureSerializer.FindCalibrationTrack((int)code)))
		{
			list.Add(new CalibrationTrackEntry(list.Count, item));
		}
		// The mocap track descriptors are resolved once and reused for every character. The ones
		// for each character are added in the same enum order between the hand tracks and the time
		// span entry.
		List<MotionCaptureSerializer.MocapTrackDescriptor> list2 = Enum.GetValues(typeof(MotionCaptureSerializer.MocapTrackCode)).Cast<MotionCaptureSerializer.MocapTrackCode>().Select((MotionCaptureSerializer.MocapTrackCode code) => MotionCaptureSerializer.FindMocapTrack((int)code))
			.ToList();
		for (int j = 0; j < header.Characters.Length; j++)
		{
			list.Add(new CharacterTrackEntry(list.Count, 2, j, (CharacterHeader ch) => ch.RHandTrack));
			list.Add(new CharacterTrackEntry(list.Count, 3, j, (CharacterHeader ch) => ch.LHandTrack));
			foreach (MotionCaptureSerializer.MocapTrackDescriptor item2 in list2)
			{
				list.Add(new ActionTrackEntry(list.Count, j, item2));
			}
			list.Add(new FramesTimeSpanEntry(list.Count, j));
		}
		// The first pass writes only the header records, inside record 32, each describing an
		// entry's id, type and array mode. An empty record 33 follows, and then the data records
		// come after it in the same entry order.
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 32, -1);
		foreach (TrackEntry item3 in list)
		{
			if (item3.ShouldWrite(header))
			{
				item3.WriteHeaderRecord(this.writer);
			}
		}
		BinaryIoExtensions.EndRecord(this.writer, be);
		ChunkRef be2 = BinaryIoExtensions.BeginRecord(this.writer, 33, -1);
		BinaryIoExtensions.EndRecord(this.writer, be2);
		// ShouldWrite is evaluated again here, so it must give the same answer as in the first
		// pass. Otherwise a data record would appear without its header record, or the reverse.
		foreach (TrackEntry item4 in list)
		{
			if (item4.ShouldWrite(header))
			{
				item4.WriteRecord(this.writer, header, calibrationDataOnly);
			}
		}
	}

	private void WriteEmptyTrackInfo(int type, string name)
	{
		ChunkRef be = BinaryIoExtensions.BeginRecord(this.writer, 37, -1);
		BinaryIoExtensions.EndRecord(this.writer, be);
	}

	/// <summary>
	/// A null Frames list is written as int.MinValue and nothing more. Otherwise the output is the
	/// frame count, then the number of tracks having a value in at least one frame, then, for each
	/// such track, its code followed by one value per frame. Example: 3 frames and 2 populated
	/// tracks give 3, 2, code A with 3 values, then code B with 3 values.
	/// </summary>
	private static void WriteCharacterFrames(BinaryWriter bw, CharacterHeader character)
	{
		if (character.Frames == null)
		{
			bw.Write(int.MinValue);
			return;
		}
		bw.Write(character.Frames.Count);
		// Tracks with no value in any frame are filtered out here, so the count written next
		// covers only tracks that actually carry data.
		MotionCaptureSerializer.MocapTrackDescriptor[] array = Enum.GetValues(typeof(MotionCaptureSerializer.MocapTrackCode)).Cast<MotionCaptureSerializer.MocapTrackCode>().Select((MotionCaptureSerializer.MocapTrackCode code) => MotionCaptureSerializer.FindMocapTrack((int)code))
			.Where((MotionCaptureSerializer.MocapTrackDescriptor track) => character.Frames.Any(track.HasValueTest))
			.ToArray();
		bw.Write(array.Length);
		MotionCaptureSerializer.MocapTrackDescriptor[] array2 = array;
		foreach (MotionCaptureSerializer.MocapTrackDescriptor track in array2)
		{
			BinaryIoExtensions.WriteEnum<MotionCaptureSerializer.MocapTrackCode>(bw, track.TrackCode);
			foreach (PoseStore frame in character.Frames)
			{
				track.WriteCallback(bw, frame);
			}
		}
	}

	private void PatchAt(long position)
	{
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "T!u/;Yd(J7", new object[2] { this, position });
	}

	/// <summary>
	/// One calibration track, of type 4 and always in array mode, so its payload is compressed. Its
	/// extra header record 41 carries the calibration track code.
	/// </summary>
	private sealed class CalibrationTrackEntry : TrackEntry
	{
		private readonly MotionCaptureSerializer.CalibrationTrackDescriptor track;

		public CalibrationTrackEntry(int id, MotionCaptureSerializer.CalibrationTrackDescriptor track)
			: base(id, 4, arrayMode: true)
		{
			this.track = track;
		}

		/// <summary>
		/// The entry is written only when the project's sub-kind allows calibration data,
		/// CalibrationFrames is non-null, and at least one frame has a value for this track.
		/// </summary>
		public override bool ShouldWrite(ProjectHeader header)
		{
			if (ProjectHeader.CanContainCalibrationData(header.SubKind) && header.CalibrationFrames != null)
			{
				ProjectHeader projectHeader = header;
				if (projectHeader.CalibrationFrames.Any(track.HasValueTest))
				{
					return true;
				}
			}
			return false;
		}

		protected override void WriteExtra(BinaryWriter bw)
		{
			base.WriteExtra(bw);
			ChunkRef be = BinaryIoExtensions.BeginRecord(bw, 41, -1);
			BinaryIoExtensions.WriteEnum<MotionCaptureSerializer.CalibrationTrackCode>(bw, track.TrackCode);
			BinaryIoExtensions.EndRecord(bw, be);
		}

		/// <summary>
		/// This throws when calibrationDataOnly is set, so in that mode ShouldWrite must reject
		/// every calibration entry for WriteTracks to finish. Otherwise, every calibration frame is
		/// written, passing MarkersPerFrame to the track's callback.
		/// </summary>
		protected override bool WritePayload(BinaryWriter bw, ProjectHeader header, bool calibrationDataOnly)
		{
			if (calibrationDataOnly)
			{
				throw new ArgumentOutOfRangeException();
			}
			BinaryIoExtensions.WriteArray(bw, header.CalibrationFrames, delegate(BinaryWriter w, CalibrationFrame frame)
			{
				track.WriteCallback(w, frame, header.MarkersPerFrame);
			});
			return false;
		}
	}

	private abstract partial class TimelineTrackEntry : TrackEntry
	{
		protected TimelineTrackEntry(int id, int type) : base(id, type)
		{
		}

		protected abstract TimelineTrack GetTrack(ProjectHeader header);

		/// <summary>
		/// An entry for a missing or empty timeline track is skipped, so only tracks with at least
		/// one clip get header and data records.
		/// </summary>
		public override bool ShouldWrite(ProjectHeader header)
		{
			TimelineTrack trackToEncode = GetTrack(header);
			if (trackToEncode != null)
			{
				return trackToEncode.Any();
			}
			return false;
		}

		/// <summary>
		/// This also throws for calibrationDataOnly, so timeline entries can only be written when
		/// ShouldWrite rejects them in that mode or the flag is off. Each clip becomes one record
		/// 19.
		/// </summary>
		protected override bool WritePayload(BinaryWriter bw, ProjectHeader header, bool calibrationDataOnly)
		{
			if (calibrationDataOnly)
			{
				throw new ArgumentOutOfRangeException();
			}
			foreach (TimelineClip clip in GetTrack(header))
			{
				ChunkRef blockStart = BinaryIoExtensions.BeginRecord(bw, 19, -1);
				BinaryIoExtensions.WriteTimeSpan(bw, clip.BeginTime);
				BinaryIoExtensions.WriteTimeSpan(bw, clip.Duration);
				BinaryIoExtensions.WriteString(bw, clip.Description, true);
				if (clip.MovementDirection.HasValue)
				{
					bw.Write(clip.MovementDirection.Value.degrees);
				}
				BinaryIoExtensions.EndRecord(bw, blockStart);
			}
			return false;
		}
	}

	/// <summary>
	/// This is the base for every track kind. The id, numeric type and array-mode flag form the
	/// header record 37 inside record 36, and subclasses append their own sub-records through
	/// WriteExtra.
	/// </summary>
	private abstract class TrackEntry
	{
		private readonly int id;

		private readonly int type;

		private readonly bool arrayMode;

		public abstract bool ShouldWrite(ProjectHeader header);

		protected abstract bool WritePayload(BinaryWriter bw, ProjectHeader header, bool calibrationDataOnly);

		protected TrackEntry(int id, int type, bool arrayMode = false)
		{
			this.id = id;
			this.type = type;
			this.arrayMode = arrayMode;
		}

		public void WriteHeaderRecord(BinaryWriter bw)
		{
			ChunkRef be = BinaryIoExtensions.BeginRecord(bw, 36, -1);
			ChunkRef be2 = BinaryIoExtensions.BeginRecord(bw, 37, -1);
			bw.Write(id);
			bw.Write(type);
			// The array-mode flag is stored as a 32-bit integer, 1 or 0, rather than as a boolean.
			bw.Write(arrayMode ? 1 : 0);
			BinaryIoExtensions.EndRecord(bw, be2);
			WriteExtra(bw);
			BinaryIoExtensions.EndRecord(bw, be);
		}

		protected virtual void WriteExtra(BinaryWriter bw)
		{
		}

		/// <summary>
		/// Each pass writes a record 38 starting with the entry id, and passes repeat while
		/// WritePayload returns true. Every payload shown returns false, so each entry currently
		/// produces exactly one data record.
		/// </summary>
		public void WriteRecord(BinaryWriter bw, ProjectHeader header, bool calibrationDataOnly)
		{
			bool flag = true;
			while (flag)
			{
				ChunkRef be = BinaryIoExtensions.BeginRecord(bw, 38, -1);
				bw.Write(id);
				if (arrayMode)
				{
					// In array mode the payload is first written to a memory stream, then encoded
					// with Lz4Codec. The record stores the uncompressed byte count followed by
					// only the compressed bytes actually produced.
					using (MemoryStream memoryStream = new MemoryStream(1024))
					{
						using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream, MotionCaptureSerializer.Utf8NoBom))
						{
							flag = WritePayload(binaryWriter, header, calibrationDataOnly);
							// The inner writer is flushed so that every payload byte has reached
							// the memory stream before its buffer is read.
							binaryWriter.Flush();
							byte[] buffer = memoryStream.GetBuffer();
							// GetBuffer returns the whole internal buffer, which can be longer
							// than the data. Length is therefore taken as the true payload size
							// for both compression and the count written.
							int num = (int)memoryStream.Length;
							Lz4Codec codec = new Lz4Codec();
							// The output buffer is sized to the codec's worst case for this input,
							// and Encode returns how many bytes it actually used.
							byte[] array = new byte[codec.GetMaxCompressedLength(num)];
							int num2 = codec.Encode(buffer, 0, num, array, array.Length);
							bw.Write(num);
							bw.Write(array, 0, num2);
						}
					}
				}
				else
				{
					flag = WritePayload(bw, header, calibrationDataOnly);
				}
				BinaryIoExtensions.EndRecord(bw, be);
			}
		}
	}

	/// <summary>
	/// One mocap track of one character, of type 5 and compressed. Its extra header records are 39,
	/// holding the character index, and 42, holding the track code.
	/// </summary>
	private sealed class ActionTrackEntry : TrackEntry
	{
		private readonly int characterIndex;

		private readonly MotionCaptureSerializer.MocapTrackDescriptor trackDescription;

		public ActionTrackEntry(int id, int characterIndex, MotionCaptureSerializer.MocapTrackDescriptor trackDescription)
			: base(id, 5, arrayMode: true)
		{
			this.characterIndex = characterIndex;
			this.trackDescription = trackDescription;
		}

		/// <summary>
		/// The entry is written only when the sub-kind allows action data, the character has a
		/// frame list, and at least one frame has a value for this track.
		/// </summary>
		public override bool ShouldWrite(ProjectHeader header)
		{
			if (ProjectHeader.CanContainActionData(header.SubKind) && header.Characters[characterIndex].Frames != null)
			{
				return header.Characters[characterIndex].Frames.Any(trackDescription.HasValueTest);
			}
			return false;
		}

		protected override void WriteExtra(BinaryWriter bw)
		{
			base.WriteExtra(bw);
			ChunkRef be = BinaryIoExtensions.BeginRecord(bw, 39, -1);
			bw.Write(characterIndex);
			BinaryIoExtensions.EndRecord(bw, be);
			ChunkRef be2 = BinaryIoExtensions.BeginRecord(bw, 42, -1);
			BinaryIoExtensions.WriteEnum<MotionCaptureSerializer.MocapTrackCode>(bw, trackDescription.TrackCode);
			BinaryIoExtensions.EndRecord(bw, be2);
		}

		/// <summary>
		/// In calibrationDataOnly mode, only frames whose index lies between the region's
		/// BeginFrame and EndFrame inclusive are written. For example, BeginFrame 10 and EndFrame
		/// 12 keep frames 10, 11 and 12. Otherwise, every frame is written.
		/// </summary>
		protected override bool WritePayload(BinaryWriter bw, ProjectHeader header, bool calibrationDataOnly)
		{
			if (calibrationDataOnly)
			{
				TimelineClip clip = header.RegionOfInterest;
				BinaryIoExtensions.WriteReadOnlyList(bw, header.Characters[characterIndex].Frames.Where((PoseStore rec, int i) => i >= clip.BeginFrame && i <= clip.EndFrame).ToList(), trackDescription.WriteCallback);
			}
			else
			{
				BinaryIoExtensions.WriteReadOnlyList(bw, header.Characters[characterIndex].Frames, trackDescription.WriteCallback);
			}
			return false;
		}
	}

	/// <summary>
	/// The per-frame time span arrays of one character, of type 6 and compressed. The extra header
	/// record 39 carries the character index.
	/// </summary>
	private sealed class FramesTimeSpanEntry : TrackEntry
	{
		private readonly int characterIndex;

		public FramesTimeSpanEntry(int id, int characterIndex)
			: base(id, 6, arrayMode: true)
		{
			this.characterIndex = characterIndex;
		}

		public override bool ShouldWrite(ProjectHeader header)
		{
			if (ProjectHeader.CanContainActionData(header.SubKind) && header.Characters[characterIndex].FramesTimeSpans != null)
			{
				return header.Characters[characterIndex].FramesTimeSpans.Any();
			}
			return false;
		}

		protected override void WriteExtra(BinaryWriter bw)
		{
			base.WriteExtra(bw);
			ChunkRef be = BinaryIoExtensions.BeginRecord(bw, 39, -1);
			bw.Write(characterIndex);
			BinaryIoExtensions.EndRecord(bw, be);
		}

		/// <summary>
		/// Each frame becomes an array of TimeSpans inside a list. In calibrationDataOnly mode, the
		/// list is cut to the region's BeginFrame through EndFrame inclusive, the same range
		/// ActionTrackEntry uses, so the two stay frame-aligned.
		/// </summary>
		protected override bool WritePayload(BinaryWriter bw, ProjectHeader header, bool calibrationDataOnly)
		{
			if (calibrationDataOnly)
			{
				TimelineClip clip = header.RegionOfInterest;
				BinaryWriter bw2 = bw;
				List<TimeSpan[]> spans = header.Characters[characterIndex].FramesTimeSpans.Where((TimeSpan[] rec, int i) => i >= clip.BeginFrame && i <= clip.EndFrame).ToList();
				BinaryIoExtensions.WriteReadOnlyList(bw2, spans, delegate(BinaryWriter w, TimeSpan[] arr)
				{
					BinaryIoExtensions.WriteArray(w, arr, delegate(BinaryWriter w2, TimeSpan ts)
					{
						BinaryIoExtensions.WriteTimeSpan(w2, ts);
					});
				});
			}
			else
			{
				BinaryIoExtensions.WriteReadOnlyList(bw, header.Characters[characterIndex].FramesTimeSpans, delegate(BinaryWriter w, TimeSpan[] arr)
				{
					BinaryIoExtensions.WriteArray(w, arr, delegate(BinaryWriter w2, TimeSpan ts)
					{
						BinaryIoExtensions.WriteTimeSpan(w2, ts);
					});
				});
			}
			return false;
		}
	}

	private sealed partial class TakesTrackEntry : TimelineTrackEntry
	{
		public TakesTrackEntry(int id) : base(id, 1)
		{
		}

		/// <summary>
		/// The project's takes timeline, of type 1. It needs a non-empty track and also a sub-kind
		/// that allows action data.
		/// </summary>
		public override bool ShouldWrite(ProjectHeader header)
		{
			if (base.ShouldWrite(header))
			{
				return ProjectHeader.CanContainActionData(header.SubKind);
			}
			return false;
		}

		protected override TimelineTrack GetTrack(ProjectHeader header)
		{
			return header.TakesTrack;
		}
	}

	/// <summary>
	/// One of a character's hand timelines; the caller passes type 2 or 3 and a selector that picks
	/// the track from the character. Record 39 in the header carries the character index.
	/// </summary>
	private sealed class CharacterTrackEntry : TimelineTrackEntry
	{
		private readonly int characterIndex;

		private readonly Func<CharacterHeader, TimelineTrack> selectFunc;

		public CharacterTrackEntry(int id, int type, int characterIndex, Func<CharacterHeader, TimelineTrack> selectFunc)
			: base(id, type)
		{
			this.characterIndex = characterIndex;
			this.selectFunc = selectFunc;
		}

		/// <summary>
		/// As with takes, a non-empty track is not enough. The project's sub-kind must also allow
		/// action data.
		/// </summary>
		public override bool ShouldWrite(ProjectHeader header)
		{
			if (base.ShouldWrite(header))
			{
				return ProjectHeader.CanContainActionData(header.SubKind);
			}
			return false;
		}

		protected override TimelineTrack GetTrack(ProjectHeader header)
		{
			return selectFunc(header.Characters[characterIndex]);
		}

		protected override void WriteExtra(BinaryWriter bw)
		{
			base.WriteExtra(bw);
			ChunkRef be = BinaryIoExtensions.BeginRecord(bw, 39, -1);
			bw.Write(characterIndex);
			BinaryIoExtensions.EndRecord(bw, be);
		}
	}
}
