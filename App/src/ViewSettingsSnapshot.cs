/// <summary>
/// Holds an immutable pair of values with value equality, and defines a codec that wraps a block
/// transform together with calibration, statistics and metadata. The pair compares and hashes both
/// elements through their default equality comparers. The codec picks its codec id and block
/// transform from a single flag in its constructor. It then exposes the calibration, a per-instance
/// statistics object, a versioned stream record and a serialized footer. Further down,
/// ViewSettingsSnapshot copies display flags, opacities, strobe settings and the current selection
/// from a MotionCaptureSession in its constructor, and ApplyTo writes them back to that session or
/// to another one.
/// </summary>
internal sealed class Pair9<T0, T1>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T0 first;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[System.Diagnostics.DebuggerHidden]
	public Pair9(T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	public T0 GetFirst()
	{
		return this.first;
	}

	public T1 GetSecond()
	{
		return this.second;
	}

	[System.Diagnostics.DebuggerHidden]
	public override bool Equals(object obj)
	{
		// The `as` cast gives null for any other type, including a Pair9 with different type
		// arguments, so such objects fall through to false; comparing the same instance returns
		// true early.
		Pair9<T0, T1> other = obj as Pair9<T0, T1>;
		if (this == other)
		{
			return true;
		}
		// The default comparers accept null elements, so two pairs whose elements are both null
		// count as equal.
		if (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first))
		{
			return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second);
		}
		return false;
	}

	[System.Diagnostics.DebuggerHidden]
	public override int GetHashCode()
	{
		// The two element hashes come from the same comparers that Equals uses, so pairs that are
		// equal always produce equal hash codes.
		int hash = (-2058430198 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295;
		return hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
	}

	[System.Diagnostics.DebuggerHidden]
	public override string ToString()
	{
		// A null provider makes string.Format use the current culture. Each element is turned into
		// a string beforehand, and a null element becomes a null argument, which is formatted as
		// empty text.
		global::System.IFormatProvider provider = null;
		string text = ResourceStrings4.GetString(-194580200);
		object[] args = new object[2];
		T0 val = first;
		args[0] = val != null ? val.ToString() : null;
		T1 val2 = second;
		args[1] = val2 != null ? val2.ToString() : null;
		return string.Format(provider, text, args);
	}
}
/// <summary>
/// Everything this codec returns is fixed at construction apart from the statistics object, which
/// the caller fills over time.
/// </summary>
internal sealed class BayerFrameCodec : ISessionHost, ISessionSource
{
	private readonly RotatableCalibration calibration;
	private readonly IMetadataSource metadataSource;
	private readonly IBlockTransform transform;
	private readonly ellaZa.Codecs.CodecTypeId codecType;
	/// <summary>
	/// There is one statistics object per codec. GetSession hands out this same instance and
	/// GetFooter serializes it, so the footer holds whatever was recorded before GetFooter is
	/// called.
	/// </summary>
	private readonly ItemStatistics statistics = new ItemStatistics();

	public BayerFrameCodec(bool useLz4, RotatableCalibration calibration, IMetadataSource metadataSource = null)
	{
		this.calibration = calibration;
		this.metadataSource = metadataSource;
		// The codec id and the transform come from the same flag, so they always match: true gives
		// the LZ4 id with Lz4Codec, and false gives the uncompressed id with PlainBlockCodec.
		this.codecType = ((!useLz4) ? ellaZa.Codecs.CodecTypeId.BayerUncompressed : ellaZa.Codecs.CodecTypeId.BayerSubtractedBackgroundLz4);
		IBlockTransform transform;
		if (useLz4)
		{
			transform = new Lz4Codec();
		}
		else
		{
			transform = new PlainBlockCodec();
		}
		this.transform = transform;
	}

	/// <summary>
	/// Returns true only when the codec was built with useLz4 false.
	/// </summary>
	public bool IsValid()
	{
		return this.codecType == ellaZa.Codecs.CodecTypeId.BayerUncompressed;
	}

	public ellaZa.Format.TrackKind GetHeader()
	{
		return ellaZa.Format.TrackKind.Color;
	}

	public IBoneSource GetSource()
	{
		return this.calibration;
	}

	public ItemStatistics GetSession()
	{
		return this.statistics;
	}

	public VersionedRecord GetStreamInfo()
	{
		// The metadata source may be null when the constructor's default was used. The record's
		// version holds the codec id cast to short, and its data holds the calibration payload.
		VersionedRecord record = new VersionedRecord(this.metadataSource);
		record.SetVersion((short)this.codecType);
		record.SetData(this.calibration.GetPayload());
		return record;
	}

	public ByteBlob GetFooter()
	{
		ByteBlob blob = new ByteBlob();
		blob.SetData(this.statistics.Serialize());
		return blob;
	}

	/// <summary>
	/// Reads length bytes from the start of source. The whole destination array is offered as
	/// capacity, and the count returned by the transform is passed on unchanged.
	/// </summary>
	public int Decode(byte[] source, int length, byte[] destination)
	{
		return this.transform.Encode(source, 0, length, destination, destination.Length);
	}
}
internal sealed class ViewSettingsSnapshot
{
	private readonly bool showVideo;

	private readonly float videoOpacity;

	private readonly bool showDepth;

	private readonly float depthOpacity;

	private readonly bool showSkin;

	private readonly float skinOpacity;

	private readonly bool showBones;

	private readonly bool showTrajectories;

	private readonly bool showStrobe;

	private readonly bool showExtraStrobe;

	private readonly bool showLimits;

	private readonly bool showCollisionObjects;

	private readonly bool showMassObjects;

	private readonly bool showGround;

	private readonly bool showCameras;

	private readonly bool showSourceOfLight;

	private readonly bool showPoseMismatch;

	private readonly bool hideBackground;

	private readonly bool showDepthFromAllSensors;

	private readonly bool alignColorVideoToDepth;

	private readonly bool showColoredPointCloudForDepth;

	/// <summary>
	/// Copied only when the session has a scene; otherwise it stays 0.
	/// </summary>
	private readonly int skeletonStrobeStep;

	/// <summary>
	/// Stays TimeSpan.Zero when the scene has no character visualizer or no strobe range at capture
	/// time.
	/// </summary>
	private readonly global::System.TimeSpan strobeDuration;

	private readonly int selectedCharacterIndex;

	/// <summary>
	/// Null means no bone selection was captured, because the session had no Character3D. Empty
	/// means a character existed but no bone was selected.
	/// </summary>
	private readonly string selectedBoneName;

	/// <summary>
	/// False whenever the session had no scene, and then ApplyTo restores nothing.
	/// </summary>
	private readonly bool isCaptured;

	public ViewSettingsSnapshot(MotionCaptureSession session)
	{
		if (session == null)
		{
			throw new global::System.ArgumentNullException(ResourceStrings4.GetString(-194611464));
		}
		// With no scene, every field keeps its default value, and that includes isCaptured.
		if (session.Scene != null)
		{
			showVideo = session.ShowVideo;
			videoOpacity = session.VideoOpacity;
			showDepth = session.ShowDepth;
			depthOpacity = session.DepthOpacity;
			showSkin = session.ShowSkin;
			skinOpacity = session.SkinOpacity;
			showBones = session.ShowBones;
			showTrajectories = session.ShowTrajectories;
			showStrobe = session.ShowStrobe;
			showExtraStrobe = session.ShowExtraStrobe;
			showLimits = session.ShowLimits;
			showCollisionObjects = session.ShowCollisionObjects;
			showMassObjects = session.ShowMassObjects;
			showGround = session.Scene.ShowGround;
			showCameras = session.Scene.ShowCameras;
			showSourceOfLight = session.Scene.ShowSourceOfLight;
			showPoseMismatch = session.ShowPoseMismatch;
			hideBackground = session.Scene.HideBackground;
			showDepthFromAllSensors = session.Scene.ShowDepthFromAllSensors;
			alignColorVideoToDepth = session.Scene.AlignColorVideoToDepth;
			showColoredPointCloudForDepth = session.Scene.ShowColoredPointCloudForDepth;
			skeletonStrobeStep = session.SkeletonStrobeStep;
			if (session.Scene.Character3DVisualizer != null)
			{
				evveTix.CharacterAnimation.TimelineClip strobeRange = session.Scene.Character3DVisualizer.StrobeRange;
				if (strobeRange != null)
				{
					strobeDuration = strobeRange.Duration;
				}
			}
			selectedCharacterIndex = session.SelectedCharacterIndex;
			// The check is on session.Character3D, but the selection is read from the scene.
			if (session.Character3D != null)
			{
				evveTix.CharacterAnimation.Bone3D selectedBone = session.Scene.SelectedBone;
				selectedBoneName = selectedBone != null ? selectedBone.Name : string.Empty;
			}
			isCaptured = true;
		}
	}

	public void ApplyTo(MotionCaptureSession session)
	{
		if (session == null)
		{
			throw new global::System.ArgumentNullException(ResourceStrings4.GetString(-194611469));
		}
		if (session.Scene != null && isCaptured)
		{
			// Each value is assigned only when it differs, so properties that already hold the
			// saved value are not set again.
			if (showVideo != session.ShowVideo)
			{
				session.ShowVideo = showVideo;
			}
			// Opacities are compared exactly as floats, so even a tiny difference triggers an
			// assignment.
			if (videoOpacity != session.VideoOpacity)
			{
				session.VideoOpacity = videoOpacity;
			}
			if (showDepth != session.ShowDepth)
			{
				session.ShowDepth = showDepth;
			}
			if (depthOpacity != session.DepthOpacity)
			{
				session.DepthOpacity = depthOpacity;
			}
			if (showSkin != session.ShowSkin)
			{
				session.ShowSkin = showSkin;
			}
			if (skinOpacity != session.SkinOpacity)
			{
				session.SkinOpacity = skinOpacity;
			}
			if (showBones != session.ShowBones)
			{
				session.ShowBones = showBones;
			}
			if (showTrajectories != session.ShowTrajectories)
			{
				session.ShowTrajectories = showTrajectories;
			}
			if (showStrobe != session.ShowStrobe)
			{
				session.ShowStrobe = showStrobe;
			}
			if (showExtraStrobe != session.ShowExtraStrobe)
			{
				session.ShowExtraStrobe = showExtraStrobe;
			}
			if (showLimits != session.ShowLimits)
			{
				session.ShowLimits = showLimits;
			}
			if (showCollisionObjects != session.ShowCollisionObjects)
			{
				session.ShowCollisionObjects = showCollisionObjects;
			}
			if (showMassObjects != session.ShowMassObjects)
			{
				session.ShowMassObjects = showMassObjects;
			}
			if (showGround != session.Scene.ShowGround)
			{
				session.Scene.ShowGround = showGround;
			}
			if (showCameras != session.Scene.ShowCameras)
			{
				session.Scene.ShowCameras = showCameras;
			}
			if (showSourceOfLight != session.Scene.ShowSourceOfLight)
			{
				session.Scene.ShowSourceOfLight = showSourceOfLight;
			}
			if (showPoseMismatch != session.ShowPoseMismatch)
			{
				session.ShowPoseMismatch = showPoseMismatch;
			}
			if (hideBackground != session.Scene.HideBackground)
			{
				session.Scene.HideBackground = hideBackground;
			}
			if (showDepthFromAllSensors != session.Scene.ShowDepthFromAllSensors)
			{
				session.Scene.ShowDepthFromAllSensors = showDepthFromAllSensors;
			}
			if (alignColorVideoToDepth != session.Scene.AlignColorVideoToDepth)
			{
				session.Scene.AlignColorVideoToDepth = alignColorVideoToDepth;
			}
			if (showColoredPointCloudForDepth != session.Scene.ShowColoredPointCloudForDepth)
			{
				session.Scene.ShowColoredPointCloudForDepth = showColoredPointCloudForDepth;
			}
			if (skeletonStrobeStep != session.SkeletonStrobeStep)
			{
				session.SkeletonStrobeStep = skeletonStrobeStep;
			}
			if (session.Scene.Character3DVisualizer != null)
			{
				evveTix.CharacterAnimation.TimelineClip strobeRange = session.Scene.Character3DVisualizer.StrobeRange;
				// If no range existed at capture but one exists now, it receives TimeSpan.Zero as
				// its duration.
				if (strobeRange != null && strobeRange.Duration != strobeDuration)
				{
					strobeRange.Duration = strobeDuration;
				}
			}
			// An out-of-range saved index is ignored. For example, index 3 with CharacterCount 3
			// leaves the current selection unchanged.
			if (selectedCharacterIndex >= 0 && selectedCharacterIndex < session.CharacterCount)
			{
				session.SelectedCharacterIndex = selectedCharacterIndex;
			}
			if (session.Character3D != null && selectedBoneName != null)
			{
				// Takes the first bone whose name matches, so with duplicate names the earliest
				// bone in Bones wins. If no bone matches, including when the saved name is empty,
				// SelectedBone is set to null.
				evveTix.CharacterAnimation.Bone3D val = global::System.Linq.Enumerable.FirstOrDefault(session.Character3D.Bones, new global::System.Func<evveTix.CharacterAnimation.Bone3D, bool>(MatchesSelectedBone));
				session.Scene.SelectedBone = val;
				// The imported skeleton is searched only when no Bone3D matched. If it finds
				// nothing either, SelectedImportedBone is set to null.
				if (val == null && session.Scene.TargetCharacter3D != null)
				{
					SkeletonJoint val2 = global::System.Linq.Enumerable.FirstOrDefault(session.Scene.TargetCharacter3D.Bones, new global::System.Func<SkeletonJoint, bool>(MatchesSelectedImportedBone));
					session.Scene.SelectedImportedBone = val2;
				}
			}
		}
	}

	/// <summary>
	/// Uses string ==, which compares names ordinally and case-sensitively.
	/// </summary>
	private bool MatchesSelectedBone(evveTix.CharacterAnimation.Bone3D bone)
	{
		return bone.Name == selectedBoneName;
	}

	private bool MatchesSelectedImportedBone(SkeletonJoint joint)
	{
		return joint.Name == selectedBoneName;
	}
}
