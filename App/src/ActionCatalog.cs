/*
 * Builds a fixed, read-only catalog of named commands. Each command pairs a name and description
 * loaded from resources with an action to run on a MotionCaptureSession. The static constructor
 * creates every item once and in order, so each grouped list is assigned only after the items it
 * holds. AllItems is assigned last and gathers every item for TryFindItem's lookup by name. A
 * caller runs an item through Bind, which invokes the stored delegate. The private helpers route
 * calibration, per-sensor tracking and take confirmation to session methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class ActionCatalog {
	public static readonly INamedItem PrimaryToggle;

	public static readonly INamedItem SecondaryToggle;

	public static readonly INamedItem TertiaryToggle;

	public static readonly INamedItem SlotOne;

	public static readonly INamedItem SlotTwo;

	public static readonly INamedItem SlotThree;

	public static readonly INamedItem SlotFour;

	public static readonly IList<INamedItem> SlotItems;

	public static readonly INamedItem SlotLoopItem;

	public static readonly IList<INamedItem> IndexedItems;

	public static readonly INamedItem TakeClipItem;

	public static readonly INamedItem BatchBoneExportItem;

	public static readonly INamedItem BatchPointCloudItem;

	public static readonly IList<INamedItem> AllItems;

	static ActionCatalog()
	{
		ActionItem primary = new ActionItem();
		primary.Name = ResourceStrings4.GetString(-194561224);
		// Only the three calibration items call SetEnabled; every other item keeps the default
		// false for its enabled flag.
		primary.SetEnabled(true);
		// PrimaryToggle and TertiaryToggle run the same non-alternate calibration; besides the
		// name, they differ in that PrimaryToggle stays unselected and has its own description.
		primary.SetSelected(false);
		primary.SetDescription(ResourceStrings4.GetString(-194561206));
		primary.SetAction(delegate(MotionCaptureSession a)
		{
			ActionCatalog.StartCalibration(a, false);
		});
		PrimaryToggle = primary;

		ActionItem secondary = new ActionItem();
		secondary.Name = ResourceStrings4.GetString(-194561195);
		secondary.SetEnabled(true);
		secondary.SetSelected(true);
		secondary.SetDescription(ResourceStrings4.GetString(-194561166));
		secondary.SetAction(delegate(MotionCaptureSession a)
		{
			// SecondaryToggle is the only item that passes true, which routes it to
			// TryStartCalibration2.
			ActionCatalog.StartCalibration(a, true);
		});
		SecondaryToggle = secondary;

		ActionItem tertiary = new ActionItem();
		tertiary.Name = ResourceStrings4.GetString(-194561124);
		tertiary.SetEnabled(true);
		tertiary.SetSelected(true);
		tertiary.SetDescription(ResourceStrings4.GetString(-194561166));
		tertiary.SetAction(delegate(MotionCaptureSession a)
		{
			ActionCatalog.StartCalibration(a, false);
		});
		TertiaryToggle = tertiary;

		ActionItem slotOne = new ActionItem();
		slotOne.Name = ResourceStrings4.GetString(-194561093);
		slotOne.SetSelected(true);
		slotOne.SetDescription(ResourceStrings4.GetString(-194561073));
		slotOne.SetAction(delegate(MotionCaptureSession a)
		{
			a.TrackFramesForward();
		});
		SlotOne = slotOne;

		ActionItem slotTwo = new ActionItem();
		slotTwo.Name = ResourceStrings4.GetString(-194561071);
		slotTwo.SetSelected(true);
		slotTwo.SetDescription(ResourceStrings4.GetString(-194561073));
		slotTwo.SetAction(delegate(MotionCaptureSession a)
		{
			a.TrackFramesBackward();
		});
		SlotTwo = slotTwo;

		ActionItem slotThree = new ActionItem();
		slotThree.Name = ResourceStrings4.GetString(-194561050);
		slotThree.SetSelected(true);
		slotThree.SetDescription(ResourceStrings4.GetString(-194561073));
		slotThree.SetAction(delegate(MotionCaptureSession a)
		{
			a.TrackCurrentFrameForward();
		});
		SlotThree = slotThree;

		ActionItem slotFour = new ActionItem();
		slotFour.Name = ResourceStrings4.GetString(-194561525);
		slotFour.SetSelected(true);
		slotFour.SetDescription(ResourceStrings4.GetString(-194561073));
		slotFour.SetAction(delegate(MotionCaptureSession a)
		{
			a.TrackCurrentFrameBackward();
		});
		SlotFour = slotFour;

		// This must follow the four slot assignments above; an earlier position would fill the
		// array with nulls.
		SlotItems = new INamedItem[]
		{
			ActionCatalog.SlotOne,
			ActionCatalog.SlotTwo,
			ActionCatalog.SlotThree,
			ActionCatalog.SlotFour
		};

		// This item and the take and batch export items below never call SetSelected or
		// SetEnabled, so both flags stay false.
		ActionItem slotLoop = new ActionItem();
		slotLoop.Name = ResourceStrings4.GetString(-194561519);
		slotLoop.SetDescription(ResourceStrings4.GetString(-194561073));
		slotLoop.SetAction(delegate(MotionCaptureSession a)
		{
			a.TrackAndReport();
		});
		SlotLoopItem = slotLoop;

		// Creates 32 items for indices 0 to 31. Each selector call has its own index parameter, so
		// each nested action captures a distinct value. Names append index + 1, so index 0 gets
		// the suffix "1".
		IndexedItems = Enumerable.ToList<INamedItem>(Enumerable.Cast<INamedItem>(Enumerable.Select<int, ActionItem>(Enumerable.Range(0, 32), delegate(int index)
		{
			ActionItem item = new ActionItem();
			item.Name = ResourceStrings4.GetString(-194561821) + (index + 1).ToString();
			item.SetSelected(true);
			item.SetDescription(ResourceStrings4.GetString(-194561251));
			item.SetAction(delegate(MotionCaptureSession b)
			{
				// The 32nd item reads sensor index 31.
				ActionCatalog.TrackGyroSensor(b, index);
			});
			return item;
		}))).AsReadOnly();

		ActionItem takeClip = new ActionItem();
		takeClip.Name = ResourceStrings4.GetString(-194561476);
		takeClip.SetDescription(ResourceStrings4.GetString(-194561469));
		takeClip.SetAction(new Action<MotionCaptureSession>(ActionCatalog.ConfirmTakeAction));
		TakeClipItem = takeClip;

		ActionItem batchBoneExport = new ActionItem();
		batchBoneExport.Name = ResourceStrings4.GetString(-194561453);
		batchBoneExport.SetDescription(ResourceStrings4.GetString(-194561422));
		batchBoneExport.SetAction(delegate(MotionCaptureSession a)
		{
			a.BiomechEditor.BatchBoneDataExport();
		});
		BatchBoneExportItem = batchBoneExport;

		ActionItem batchPointCloud = new ActionItem();
		batchPointCloud.Name = ResourceStrings4.GetString(-194561405);
		batchPointCloud.SetDescription(ResourceStrings4.GetString(-194561422));
		batchPointCloud.SetAction(delegate(MotionCaptureSession a)
		{
			a.BiomechEditor.BatchPointCloudExport();
		});
		BatchPointCloudItem = batchPointCloud;

		// The order is the seven single items, then the four slot items, then the 32 indexed
		// items, for 43 in all. TryFindItem takes the first match, so an earlier item shadows a
		// later one with the same name.
		AllItems = Enumerable.ToList<INamedItem>(Enumerable.Concat<INamedItem>(Enumerable.Concat<INamedItem>(new INamedItem[]
		{
			ActionCatalog.PrimaryToggle,
			ActionCatalog.SecondaryToggle,
			ActionCatalog.TertiaryToggle,
			ActionCatalog.SlotLoopItem,
			ActionCatalog.TakeClipItem,
			ActionCatalog.BatchBoneExportItem,
			ActionCatalog.BatchPointCloudItem
		}, ActionCatalog.SlotItems), ActionCatalog.IndexedItems)).AsReadOnly();
	}

	/// <summary>
	/// When alternate is false the call goes to TryStartCalibration, and when true to
	/// TryStartCalibration2; both calls pass true.
	/// </summary>
	private static void StartCalibration(this MotionCaptureSession session, bool alternate)
	{
		if (alternate)
		{
			session.TryStartCalibration2(true);
			return;
		}
		session.TryStartCalibration(true);
	}

	private static void TrackGyroSensor(this MotionCaptureSession session, int index)
	{
		// Assumes the scene holds at least index + 1 gyro sensors.
		evveTix.MotionCapture.GyroSensor sensor = session.Scene.GyroSensors[index];
		session.TrackWithGyro(sensor, true);
	}

	private static void ConfirmTakeAction(MotionCaptureSession session)
	{
		evveTix.CharacterAnimation.TimelineClip take = null;
		// With a null or empty last import path, take stays null and is passed on as null.
		// Otherwise a take matching that path must exist.
		if (!string.IsNullOrEmpty(session.GetLastImportPath()))
		{
			take = Enumerable.FirstOrDefault<evveTix.CharacterAnimation.TimelineClip>(session.Takes, delegate(evveTix.CharacterAnimation.TimelineClip clip)
			{
				// Compares each take's Description with the last import path by string equality;
				// the first match wins.
				return clip.Description == session.GetLastImportPath();
			});
			if (take == null)
			{
				// The message is the localized format text with the unmatched import path
				// inserted.
				throw new ApplicationException(string.Format(LocalizedStrings3.GetResourceText3(), session.GetLastImportPath()));
			}
		}
		// The export path lambda runs only when TryConfirmRegionAction calls it, so it reads the
		// path at that moment rather than now.
		session.TryConfirmRegionAction(take, delegate
		{
			return session.GetLastExportPath();
		}, new VisibilityPredicate(delegate(IHostedView view, bool flag)
		{
			return ActionCatalog.ApplyTitle(session, view);
		}), true);
	}

	/// <summary>
	/// Applies the last session path to a non-null view through HasTitle, ignores that call's
	/// result and always returns true. A null view is skipped.
	/// </summary>
	private static bool ApplyTitle(MotionCaptureSession session, IHostedView view)
	{
		if (view != null)
		{
			view.HasTitle(session.GetLastSessionPath());
		}
		return true;
	}

	/// <summary>
	/// Linear search over AllItems by exact name; on no match, item is null and the method returns
	/// false.
	/// </summary>
	public static bool TryFindItem(string name, out INamedItem item)
	{
		item = Enumerable.FirstOrDefault<INamedItem>(ActionCatalog.AllItems, delegate(INamedItem candidate)
		{
			return candidate.Name == name;
		});
		return item != null;
	}

	private sealed class ActionItem : INamedItem
	{
		private string name;

		private bool enabled;

		private bool selected;

		private string description;

		private Action<MotionCaptureSession> action;

		public string Name {
			get { ActionItem a = this; return a.name; }
			
			set { name = value; }
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsEnabled()
		{
			ActionItem a = this;
			return a.enabled;
		}

		public void SetEnabled(bool a)
		{
			enabled = a;
		}

		/// <summary>
		/// Returns the selected flag set by SetSelected.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool IsReadOnly()
		{
			ActionItem a = this;
			return a.selected;
		}

		public void SetSelected(bool a)
		{
			selected = a;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string GetDescription()
		{
			ActionItem a = this;
			return a.description;
		}

		public void SetDescription(string a)
		{
			description = a;
		}

		public void Bind(MotionCaptureSession a)
		{
			// With no action set, GetAction returns null and invoking it throws
			// NullReferenceException; every catalog item sets one in the static constructor.
			GetAction().Invoke(a);
		}

		public Action<MotionCaptureSession> GetAction()
		{
			ActionItem a = this;
			return a.action;
		}

		public void SetAction(Action<MotionCaptureSession> a)
		{
			action = a;
		}

		/// <summary>
		/// Returning Name makes list displays show the item's name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
