/*
 * Three unrelated internal types. CTraker answers every device and source query by handing the
 * call to an invoker obtained from ResourceLoader. GradientMap computes per-cell Sobel gradient
 * magnitudes of a HeightGrid and tracks the smallest and largest. EndorphinCharacterBuilder parses
 * a text motion file into a Skeleton and an array of Pose3D frames, then scales and stores a
 * reference pose. It maps the rig onto another character by trying several MappingFactory
 * strategies in turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class CTraker : IInputDevice, ISource
{
	private readonly IProjectStorage _storage;

	/// <summary>
	/// The storage is only held here; none of the interface members below read it.
	/// </summary>
	public CTraker(IProjectStorage storage)
	{
		_storage = storage;
	}
	/// <summary>
	/// Every member follows the same pattern: it fetches the invoker, passes the resource stream, a
	/// key string and an argument array that starts with this (plus any timing argument), and casts
	/// the returned object to the member's type.
	/// </summary>
	string ISource.Name => (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "::7O>Yd(M*", new object[]
	{
		this
	});
	int ISource.GetIndex() => (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "@(!GPYd(Lu", new object[]
	{
		this
	});
	string ISource.GetDescription() => (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "IC6MmYd(M1", new object[]
	{
		this
	});
	AssetDescriptor ISource.GetResult() => (AssetDescriptor)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "BXP:XYd(M#", new object[]
	{
		this
	});
	bool ISource.HasValue() => (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "_mQq^Yd(Lc", new object[]
	{
		this
	});
	bool IInputDevice.WasKeyPressed(PlaybackTiming timing) => (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "<jfBFYd(LR", new object[]
	{
		this,
		timing
	});
	bool IInputDevice.IsKeyUp(PlaybackTiming timing) => (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "qR*c@Yd(LY", new object[]
	{
		this,
		timing
	});
	bool IInputDevice.IsKeyDown(PlaybackTiming timing) => (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), ";RNsBYd(Jf", new object[]
	{
		this,
		timing
	});
	bool IInputDevice.IsConnected() => (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "J$l_oYd(L`", new object[]
	{
		this
	});
	bool IInputDevice.IsAvailable() => (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), ".(-LmYd(LO", new object[]
	{
		this
	});
	string IInputDevice.GetDeviceName() => (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "@^WYRYd(Lm", new object[]
	{
		this
	});
	public AssetCategory GetInfo() => (AssetCategory)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "bI+dfYd(Jj", new object[]
	{
		this
	});
}

internal sealed class GradientMap
{
	public readonly int SizeX;

	public readonly int SizeY;

	/// <summary>
	/// One entry per cell, row-major, indexed x + y * SizeX; int.MinValue marks a cell not yet
	/// computed.
	/// </summary>
	private readonly int[] _gradients;

	private int _minGradient;

	private int _maxGradient;

	public GradientMap(int x, int y)
	{
		SizeX = x;
		SizeY = y;
		_gradients = new int[x * y];
	}

	/// <summary>
	/// Must run before the region overload of AddImage does anything: the constructor leaves cells
	/// at 0, which that loop treats as already computed. Min starts at int.MaxValue and max at
	/// int.MinValue so the first computed value replaces both.
	/// </summary>
	public void Reset()
	{
		for (int i = 0; i < _gradients.Length; i++)
		{
			_gradients[i] = int.MinValue;
		}
		SetLowThreshold(int.MaxValue);
		SetMaxGradient(int.MinValue);
	}

	public void AddImage(HeightGrid right)
	{
		if (right == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194520686));
		}
		Reset();
		AddImage(right, 0, 0, right.Width, right.Height);
	}

	/// <summary>
	/// Computes only cells inside the given rectangle that are still unmarked, so repeated calls
	/// over overlapping regions fill in new cells without recomputing old ones.
	/// </summary>
	public void AddImage(HeightGrid right, int x, int y, int width, int height)
	{
		if (right == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194520659));
		}
		if (right.Width != SizeX)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194520777));
		}
		if (right.Height != SizeY)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194520740));
		}
		// The range is clamped to [1, Size-1) on both axes so every 3x3 neighbour read below stays
		// inside the grid; border cells are never computed and keep their reset value.
		int num = Math.Max(1, y);
		int num2 = Math.Min(SizeY - 1, y + height);
		int num3 = Math.Max(1, x);
		int num4 = Math.Min(SizeX - 1, x + width);
		for (int i = num; i < num2; i++)
		{
			for (int j = num3; j < num4; j++)
			{
				int num6 = j + i * SizeX;
				if (_gradients[num6] != int.MinValue)
				{
					continue;
				}
				// Horizontal Sobel term: right column minus left column, centre row weighted 2.
				// Example: left column heights 0, right column 10 gives 10 + 20 + 10 = 40.
				int num7 = -right.Heights[num6 - 1 - SizeX] - 2 * right.Heights[num6 - 1] - right.Heights[num6 - 1 + SizeX] + right.Heights[num6 + 1 - SizeX] + 2 * right.Heights[num6 + 1] + right.Heights[num6 + 1 + SizeX];
				// Vertical Sobel term: bottom row minus top row. With the example's rows symmetric
				// top to bottom it is 0, so the magnitude below is round(sqrt(1600 + 0)) = 40.
				int num5 = -right.Heights[num6 - 1 - SizeX] - 2 * right.Heights[num6 - SizeX] - right.Heights[num6 + 1 - SizeX] + right.Heights[num6 - 1 + SizeX] + 2 * right.Heights[num6 + SizeX] + right.Heights[num6 + 1 + SizeX];
				int num8 = (int)Math.Round(Math.Sqrt(num7 * num7 + num5 * num5));
				_gradients[num6] = num8;
				if (num8 > GetMaxGradient())
				{
					SetMaxGradient(num8);
				}
				if (num8 < GetMinGradient())
				{
					SetLowThreshold(num8);
				}
			}
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetValue(int x, int y)
	{
		return _gradients[x + y * SizeX];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetValue(int index)
	{
		return _gradients[index];
	}

	public int GetMinGradient()
	{
		return _minGradient;
	}

	private void SetLowThreshold(int value)
	{
		_minGradient = value;
	}

	public int GetMaxGradient()
	{
		return _maxGradient;
	}

	private void SetMaxGradient(int value)
	{
		_maxGradient = value;
	}
}


internal sealed class EndorphinCharacterBuilder : AnimationClipBase
{
	/// <summary>
	/// Shared by both Load overloads and ReadLine; it is closed once parsing finishes, which also
	/// closes the stream passed to the public Load.
	/// </summary>
	private TextReader streamReader;

	/// <summary>
	/// Counts every read, including the final one that returns null.
	/// </summary>
	private int lineIdx;

	/// <summary>
	/// Static and mutable, so a change affects every later load; offsets and root translations are
	/// multiplied by it, e.g. 100 becomes 1.
	/// </summary>
	public static float node_scale = 0.01f;

	public override void Load(Stream aStream, GraphicsDevice aDevice)
	{
		streamReader = new StreamReader(aStream);
		Load(streamReader);
	}

	/// <summary>
	/// Parses in three phases: the node hierarchy, then two optional header lines, then one row of
	/// channel values per frame. Any structural mismatch throws.
	/// </summary>
	private void Load(TextReader textReader)
	{
		SetRig(new Skeleton());
		SkeletonJoint bone3D = null;
		List<ValueBag> dstCharActions = new List<ValueBag>();
		streamReader = textReader;
		string text = ReadLine();
		if (text != ResourceStrings4.GetString(-194549478))
		{
			throw new Exception(ResourceStrings4.GetString(-194549264));
		}
		// Placeholder parent for the first node; boneClass tracks the node currently open and
		// moves back up on closing lines.
		SkeletonJoint boneClass = new SkeletonJoint(null, string.Empty);
		while ((text = ReadLine()) != ResourceStrings4.GetString(-194549462))
		{
			if (text == null)
			{
				throw new Exception(ResourceStrings4.GetString(-194549735));
			}
			if (text.Length <= 0)
			{
				continue;
			}
			string text2 = ContentHelpers.SplitOnSeparators(text)[0];
			if (text2 == ResourceStrings4.GetString(-194549421) || text2 == ResourceStrings4.GetString(-194549394) || text == ResourceStrings4.GetString(-194549333))
			{
				string nodeName;
				bool isVisible;
				if (text2 == ResourceStrings4.GetString(-194549421) || text2 == ResourceStrings4.GetString(-194549394))
				{
					nodeName = ContentHelpers.SplitOnSeparators(text)[1];
					isVisible = false;
				}
				else
				{
					// End-marker lines have no name of their own, so they take the enclosing
					// node's name plus a suffix and are the only nodes created visible.
					nodeName = boneClass.Name + ResourceStrings4.GetString(-194549723);
					isVisible = true;
				}
				SkeletonJoint boneClass2 = new SkeletonJoint(GetRig(), nodeName);
				boneClass2.IsVisible = isVisible;
				if (text2 == ResourceStrings4.GetString(-194549394) || text == ResourceStrings4.GetString(-194549333))
				{
					boneClass.AddChild(boneClass2);
				}
				// Only one keyword sets bone3D; if it appears more than once the last such node
				// becomes the root.
				if (text2 == ResourceStrings4.GetString(-194549421))
				{
					bone3D = boneClass2;
				}
				ValueBag item = new ValueBag();
				item.sourceMap = boneClass2;
				dstCharActions.Add(item);
				if ((text = ReadLine()) != ResourceStrings4.GetString(-194571964))
				{
					throw new Exception(ResourceStrings4.GetString(-194549708) + text);
				}
				text = ReadLine();
				// The offset line must follow; tokens 1 to 3 give the local translation used as
				// the bone's rest offset.
				if (text != null && text.StartsWith(ResourceStrings4.GetString(-194549678)))
				{
					string[] array = ContentHelpers.SplitOnSeparators(text);
					Vector3 localTranslation = default(Vector3);
					localTranslation.X = ContentHelpers.ParseFloat(array[1]);
					localTranslation.Y = ContentHelpers.ParseFloat(array[2]);
					localTranslation.Z = ContentHelpers.ParseFloat(array[3]);
					boneClass2.LocalTranslation = localTranslation;
				}
				else
				{
					throw new Exception(ResourceStrings4.GetString(-194549649) + text);
				}
				if (text2 == ResourceStrings4.GetString(-194549421) || text2 == ResourceStrings4.GetString(-194549394))
				{
					text = ReadLine();
					if (text != null && text.StartsWith(ResourceStrings4.GetString(-194549630)))
					{
						string[] array2 = ContentHelpers.SplitOnSeparators(text);
						// Tokens from index 2 on are the channel names, skipping empties; their
						// order defines both the column order of each frame row and the order
						// rotations are multiplied.
						for (int i = 2; i < array2.Length; i++)
						{
							if (array2[i] != null && array2[i] != string.Empty)
							{
								item.AddName(array2[i]);
							}
						}
					}
					else
					{
						throw new Exception(ResourceStrings4.GetString(-194549615) + text);
					}
				}
				boneClass = boneClass2;
			}
			if (text == ResourceStrings4.GetString(-194571940))
			{
				boneClass = boneClass.Parent;
			}
		}
		do
		{
			text = ReadLine();
		}
		while (text != null && text.Length == 0);
		if (text != null)
		{
			string[] array3 = text.Split(':');
			if (array3[0] == ResourceStrings4.GetString(-194549578))
			{
				// The count is parsed but not kept, so its only effect is that a non-integer value
				// throws.
				int.Parse(array3[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat);
			}
		}
		do
		{
			text = ReadLine();
		}
		while (text != null && text.Length == 0);
		if (text != null)
		{
			string[] array4 = text.Split(':');
			if (array4[0] == ResourceStrings4.GetString(-194549565))
			{
				// The frame time is in seconds and TimeSpan ticks are 100 ns, so 0.04 s becomes
				// 400000 ticks.
				long ticks = (long)(double.Parse(array4[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat) * 10000000.0);
				SetFrameDuration(TimeSpan.FromTicks(ticks));
			}
		}
		GetRig().RootBone = bone3D;
		// Bones are added in declaration order, which is the same order used to fill pose
		// rotations below, so rotation index i matches bone i.
		foreach (ValueBag item2 in dstCharActions)
		{
			GetRig().AddBone(item2.sourceMap);
		}
		List<Pose3D> list = new List<Pose3D>();
		while ((text = ReadLine()) != null)
		{
			string[] array5 = ContentHelpers.SplitOnSeparators(text);
			int num2 = 0;
			// Each row is one flat list: every node's channels in turn, consumed left to right by
			// num2.
			foreach (ValueBag item3 in dstCharActions)
			{
				foreach (string declaredChannel in item3.namesLowered)
				{
					item3.valuesByName[declaredChannel] = ContentHelpers.ParseFloat(array5[num2]);
					num2++;
				}
			}
			Pose3D pose3D = new Pose3D(dstCharActions.Count);
			int num3 = 0;
			foreach (ValueBag item4 in dstCharActions)
			{
				Vector3 translation = item4.sourceMap.LocalTranslation;
				Vector3 vector = new Vector3
				{
					X = item4[ResourceStrings4.GetString(-194549548)],
					Y = item4[ResourceStrings4.GetString(-194549532)],
					Z = item4[ResourceStrings4.GetString(-194549516)]
				};
				// A zero translation from the channel values falls back to the node's offset.
				if (vector.Length() > float.Epsilon)
				{
					translation = vector;
				}
				Quaternion quaternion = Quaternion.Identity;
				Quaternion quaternion2 = Quaternion.Identity;
				Quaternion quaternion3 = Quaternion.Identity;
				Quaternion quaternion4 = Quaternion.Identity;
				// Rotations compose in the channel order declared for the node, e.g. channels
				// listed as Z, X, Y multiply Z then X then Y. Non-rotation channels match none of
				// the three tests and are skipped.
				foreach (string declaredChannel2 in item4.namesLowered)
				{
					float num4 = (float)MathUtil.DegreesToRadians(item4[declaredChannel2]);
					if (float.IsNaN(num4))
					{
						throw new ArithmeticException(ResourceStrings4.GetString(-194548988));
					}
					if (declaredChannel2.Equals(ResourceStrings4.GetString(-194548915), StringComparison.InvariantCultureIgnoreCase))
					{
						quaternion2 = Quaternion.RotationAxis(new Vector3(1f, 0f, 0f), num4);
						quaternion2.Normalize();
						quaternion = Quaternion.Multiply(quaternion, quaternion2);
					}
					if (declaredChannel2.Equals(ResourceStrings4.GetString(-194548899), StringComparison.InvariantCultureIgnoreCase))
					{
						quaternion3 = Quaternion.RotationAxis(new Vector3(0f, 1f, 0f), num4);
						quaternion3.Normalize();
						quaternion = Quaternion.Multiply(quaternion, quaternion3);
					}
					if (declaredChannel2.Equals(ResourceStrings4.GetString(-194548883), StringComparison.InvariantCultureIgnoreCase))
					{
						quaternion4 = Quaternion.RotationAxis(new Vector3(0f, 0f, 1f), num4);
						quaternion4.Normalize();
						quaternion = Quaternion.Multiply(quaternion, quaternion4);
					}
				}
				quaternion.Normalize();
				pose3D.Rotations[num3] = quaternion;
				num3++;
				// Only the root's translation is stored in the pose; other bones move by rotation
				// alone.
				if (item4.sourceMap == bone3D)
				{
					pose3D.Translation = translation;
				}
			}
			list.Add(pose3D);
		}
		streamReader.Close();
		// A file with no frame rows still yields one identity pose so the reference pose below
		// exists.
		if (list.Count == 0)
		{
			list.Add(new Pose3D(GetRig().Bones.Count));
			for (int i = 0; i < GetRig().Bones.Count; i++)
			{
				list[0].Rotations[i] = Quaternion.Identity;
			}
		}
		SetPoses(list.ToArray());
		// Must run after SetPoses, since it scales the poses' translations, and before the
		// reference pose is cloned, so that pose holds scaled values.
		ChangeScale(node_scale);
		// The first frame becomes the rest pose, and each joint's axis rotation is set from it.
		GetRig().RefPose = GetPoses()[0].Clone();
		GetRig().CurrentPose = GetRig().RefPose.Clone();
		for (int i = 0; i < GetRig().Bones.Count; i++)
		{
			GetRig().Bones[i].Joint.SetAxisRotation(GetRig().RefPose.Rotations[i]);
		}
	}

	/// <summary>
	/// Lines come back trimmed, so blank or indented lines compare equal to the keyword strings;
	/// null still signals end of stream.
	/// </summary>
	private string ReadLine()
	{
		string text = streamReader.ReadLine();
		lineIdx++;
		if (text != null)
		{
			text = text.Trim();
		}
		return text;
	}

	private void ChangeScale(float scaleFactor)
	{
		// A uniform scaling matrix, so TransformCoordinate simply multiplies each component by
		// scaleFactor.
		Matrix matrix = Matrix.Scaling(scaleFactor, scaleFactor, scaleFactor);
		foreach (SkeletonJoint bone in GetRig().Bones)
		{
			Vector3 localTranslation = Vector3.TransformCoordinate(bone.LocalTranslation, matrix);
			bone.LocalTranslation = localTranslation;
		}
		foreach (Pose3D item in GetPoses())
		{
			item.Translation = Vector3.TransformCoordinate(item.Translation, matrix);
		}
	}

	/// <summary>
	/// Returns null when the character already shares this rig's structure. Otherwise it tries
	/// root, spine, limb and empty mappings in that order and uses the first non-null one.
	/// </summary>
	public override MotionRetargeter BuildClip(Character3D charModel)
	{
		if (SkeletonHelper.HasSameStructure(charModel, GetRig()))
		{
			return null;
		}
		MotionRetargeter actionName = MappingFactory.CreateRootMapping(charModel, GetRig());
		if (actionName == null)
		{
			actionName = MappingFactory.CreateSpineMapping(charModel, GetRig());
		}
		if (actionName == null)
		{
			actionName = MappingFactory.CreateLimbMapping(charModel, GetRig());
		}
		if (actionName == null)
		{
			actionName = MappingFactory.CreateEmptyMapping(charModel, GetRig());
		}
		actionName.XmlNamespace = ResourceStrings4.GetString(-194548867);
		return actionName;
	}
}
