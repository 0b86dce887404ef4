/*
 * Holds the appearance of one motion-capture actor behind bindable properties, and keeps it on
 * screen. Almost every property reads from and writes to the active appearance of the character
 * preview. Each setter ends in OnChanged, which rebuilds the preview, redraws the scene and
 * notifies every listed property. Color setters first call the link helpers, which copy head color
 * onto hands and force arm color to match the clothing model, or switch the model when arms no
 * longer match. The hands-follow-face flag is stored here rather than in the appearance, and is
 * re-derived from the colors on construction and load.
 */
using System.ComponentModel;
using System.IO;
using evveTix.CharacterAnimation;
using SharpDX;

namespace evveTix.MotionCapture
{
	public class ActorProperties : INotifyPropertyChanged
	{
		#region Private fields

		/// <summary>
		/// Scene redrawn after every change; the constructor stores it without checking it.
		/// </summary>
		private readonly Scene2 scene;
		/// <summary>
		/// Source of the active appearance and the built character; ApplyAppearance rebuilds the
		/// character from the appearance.
		/// </summary>
		private readonly CharacterPreview skin;

		/// <summary>
		/// Not part of the appearance; it is derived by UpdateColorLinkForHands, so it starts true
		/// whenever hands and head already share a color.
		/// </summary>
		private bool handsColorSameAsFace;

		#endregion

		#region Constructor

		/// <summary>
		/// The flag is derived before EnsureColorLinks so the links act on the loaded colors, and
		/// ApplyAppearance then shows the linked result. No notifications are raised here.
		/// </summary>
		public ActorProperties(Scene2 scene, CharacterPreview skinVisualizer)
		{
			this.scene = scene;
			this.skin = skinVisualizer;
			this.UpdateColorLinkForHands();
			this.EnsureColorLinks();
			this.skin.ApplyAppearance();
		}

		/// <summary>
		/// The character built from the appearance; Height and Weight read their values from it
		/// rather than from the appearance.
		/// </summary>
		private Character3D Character
		{
			get { return this.skin.GetPrimaryCharacter(); }
		}

		#endregion

		#region Using ActorAppearance functionality

		public ActorAppearance Appearance
		{
			get { return this.skin.GetActiveAppearance(); }
		}

		#region Body Type

		public Gender Gender
		{
			get { return this.Appearance.Gender; }
			set
			{
				this.Appearance.Gender = value;
				this.OnChanged();
			}
		}

		public float Height
		{
			// Reads the height of the built character, so the value shown is whatever
			// ApplyAppearance produced from the stored height.
			get { return this.Character.Height; }
			set
			{
				this.Appearance.Height = value;
				this.OnChanged();
			}
		}

		public float HeadSizeScale
		{
			get { return this.Appearance.HeadSizeScale; }
			set
			{
				this.Appearance.HeadSizeScale = value;
				this.OnChanged();
			}
		}

		public float ShouldersWidthScale
		{
			get { return this.Appearance.ShouldersWidthScale; }
			set
			{
				this.Appearance.ShouldersWidthScale = value;
				this.OnChanged();
			}
		}

		public float ArmsLengthScale
		{
			get { return this.Appearance.ArmsLengthScale; }
			set
			{
				this.Appearance.ArmsLengthScale = value;
				this.OnChanged();
			}
		}

		public float LegsLengthScale
		{
			get { return this.Appearance.LegsLengthScale; }
			set
			{
				this.Appearance.LegsLengthScale = value;
				this.OnChanged();
			}
		}

		public float FeetSizeScale
		{
			get { return this.Appearance.FeetSizeScale; }
			set
			{
				this.Appearance.FeetSizeScale = value;
				this.OnChanged();
			}
		}

		public float Weight
		{
			// Read-only and derived by the built character; BodyMassIndex and Height are the
			// inputs that change it.
			get { return this.Character.Mass; }
		}

		public float BodyMassIndex
		{
			get { return this.Appearance.BodyMassIndex; }
			set
			{
				this.Appearance.BodyMassIndex = value;
				this.OnChanged();
			}
		}

		#endregion

		#region Clothing

		/// <summary>
		/// True to keep HandsColor the same as HeadColor whenever color links are ensured.
		/// </summary>
		public bool HandsColorSameAsFace
		{
			// Setting false only stops future copying; HandsColor keeps its current value.
			get { return this.handsColorSameAsFace; }
			set
			{
				this.handsColorSameAsFace = value;
				if (value)
					this.EnsureColorLinks();
				this.OnChanged();
			}
		}

		public ClothingModel ClothingModel
		{
			get { return this.Appearance.ClothingModel; }
			set
			{
				// Setting the same model skips the arm-color bookkeeping but still notifies.
				if (this.Appearance.ClothingModel != value)
				{
					// Switching away from overlapped arm colors
					if (this.Appearance.ClothingModel == ClothingModel.TShirtOverLongSleeveShirt)
					{
						// Keeps the separate arm color before a linked model overwrites it, so a
						// later switch back can restore it.
						this.armsColorBak = this.Appearance.ArmsColor;
					}

					this.Appearance.ClothingModel = value;

					// Switching to overlapped arm colors
					if (value == ClothingModel.TShirtOverLongSleeveShirt)
					{
						// An arm color equal to the shirt or hands is taken as a leftover link,
						// and the saved color returns; for example LongSleeveShirt copied the
						// shirt onto the arms, so switching back brings the earlier arm color
						// instead of the shirt color.
						if (this.Appearance.ArmsColor == this.Appearance.ShirtColor || this.Appearance.ArmsColor == this.Appearance.HandsColor)
						{
							this.Appearance.ArmsColor = this.armsColorBak;
						}
					}

					this.EnsureColorLinks();
				}

				this.OnChanged();
			}
		}

		public float ShirtLength
		{
			get { return this.Appearance.ShirtLength; }
			set
			{
				this.Appearance.ShirtLength = value;
				this.OnChanged();
			}
		}

		public float LongSleeveLength
		{
			get { return this.Appearance.LongSleeveLength; }
			set
			{
				this.Appearance.LongSleeveLength = value;
				this.OnChanged();
			}
		}

		public float ShortSleeveLength
		{
			get { return this.Appearance.ShortSleeveLength; }
			set
			{
				this.Appearance.ShortSleeveLength = value;
				this.OnChanged();
			}
		}

		#endregion

		#region Clothing fit

		public float ChestSize
		{
			get { return this.Appearance.ChestSize; }
			set
			{
				this.Appearance.ChestSize = value;
				this.OnChanged();
			}
		}

		public float BustSize
		{
			get { return this.Appearance.BustSize; }
			set
			{
				this.Appearance.BustSize = value;
				this.OnChanged();
			}
		}

		public float WaistSize
		{
			get { return this.Appearance.WaistSize; }
			set
			{
				this.Appearance.WaistSize = value;
				this.OnChanged();
			}
		}

		public float HipsSize
		{
			get { return this.Appearance.HipsSize; }
			set
			{
				this.Appearance.HipsSize = value;
				this.OnChanged();
			}
		}

		public float BellySize
		{
			get { return this.Appearance.BellySize; }
			set
			{
				this.Appearance.BellySize = value;
				this.OnChanged();
			}
		}

		#endregion

		#region Color

		public Color ShirtColor
		{
			get { return this.Appearance.ShirtColor; }
			set
			{
				this.Appearance.ShirtColor = value;
				// Under LongSleeveShirt this also recolors the arms.
				this.EnsureColorLinks();
				this.OnChanged();
			}
		}

		public Color PantsColor
		{
			get { return this.Appearance.PantsColor; }
			set
			{
				this.Appearance.PantsColor = value;
				this.OnChanged();
			}
		}

		public Color HandsColor
		{
			get { return this.Appearance.HandsColor; }
			set
			{
				this.Appearance.HandsColor = value;
				// The flag is recomputed from the new color: a hand color different from the head
				// turns the flag off, so the next line does not overwrite it with the head color.
				this.UpdateColorLinkForHands();
				this.EnsureColorLinks();
				this.OnChanged();
			}
		}

		public Color HeadColor
		{
			get { return this.Appearance.HeadColor; }
			set
			{
				this.Appearance.HeadColor = value;
				// With the flag on, the hands follow the head, and under TShirt the arms follow
				// the hands as well.
				this.EnsureColorLinks();
				this.OnChanged();
			}
		}

		public Color ShoesColor
		{
			get { return this.Appearance.ShoesColor; }
			set
			{
				this.Appearance.ShoesColor = value;
				this.OnChanged();
			}
		}

		public Color ShoeSolesColor
		{
			get { return this.Appearance.ShoeSolesColor; }
			set
			{
				this.Appearance.ShoeSolesColor = value;
				this.OnChanged();
			}
		}

		public Color HairColor
		{
			get { return this.Appearance.HairColor; }
			set
			{
				this.Appearance.HairColor = value;
				this.OnChanged();
			}
		}

		public Color ArmsColor
		{
			get { return this.Appearance.ArmsColor; }
			set
			{
				this.Appearance.ArmsColor = value;
				// An arm color that no longer matches its linked color switches the model to
				// TShirtOverLongSleeveShirt, so the chosen color survives later link passes.
				this.BreakColorLinksForArmsIfNeeded();
				this.OnChanged();
			}
		}

		#endregion

		/// <param name="firstActorAppearance">Appearance of the first actor to get defaults for; appearances of all actors with higher indices are derived from it.</param>
		public static ActorAppearance GetDefaultAppearance(ActorAppearance firstActorAppearance, int actorIndex)
		{
			// The first actor's appearance is cloned, so it is left unchanged; hands, head, hair
			// and shoes keep its colors.
			ActorAppearance appearance = firstActorAppearance.Clone();

			// Other actors' colors are derived by rotating the color channels by the actor index
			appearance.PantsColor = ColorPalettes.RotateChannels(appearance.PantsColor, actorIndex);
			appearance.ArmsColor = ColorPalettes.RotateChannels(appearance.ArmsColor, actorIndex);
			appearance.ShirtColor = ColorPalettes.RotateChannels(appearance.ShirtColor, actorIndex);
			// Arm color is fixed to the model after the rotation, so arms stay in step with the
			// shirt or the (unrotated) hands they copy.
			EnsureColorCorrespondenceToClothingModel(appearance);

			return appearance;
		}

		#endregion

		#region Internals

		/// <summary>
		/// Arm color restored when returning to TShirtOverLongSleeveShirt from a linked model; it
		/// starts at a fixed palette color until a real arm color has been saved.
		/// </summary>
		private SharpDX.Color armsColorBak = ColorPalettes.SteelBlueAccent;

		/// <summary>
		/// Changes colors represented by other properties in the case they are in some predefined relations. In this case,
		/// what we determine to be a predefined relation is when one color is copied on the other color.
		/// </summary>
		private void EnsureColorLinks()
		{
			// When HandsColorSameAsFace is true, it poses additional restriction over the HandsColor so that any
			// alteration to it goes also towards HeadColor.
			if (this.HandsColorSameAsFace)
				this.Appearance.HandsColor = this.Appearance.HeadColor;

			// Ensure correspondence to the clothing model, if there is any restriction.
			EnsureColorCorrespondenceToClothingModel(this.Appearance);
		}

		/// <summary>
		/// LongSleeveShirt shows the arms in the shirt color, TShirt shows bare forearms in the hand
		/// color; other models keep ArmsColor independent.
		/// </summary>
		private static void EnsureColorCorrespondenceToClothingModel(ActorAppearance appearance)
		{
			// Only two models constrain the arms; in any other model ArmsColor is left as set.
			switch (appearance.ClothingModel)
			{
				case ClothingModel.LongSleeveShirt:
					appearance.ArmsColor = appearance.ShirtColor;
					break;
				case ClothingModel.TShirt:
					appearance.ArmsColor = appearance.HandsColor;
					break;
			}
		}

		/// <summary>
		/// Used when loading without clothing-model priority: a mismatched arm color changes the
		/// model rather than the color, and the hands flag is re-derived.
		/// </summary>
		private void UpdateColorLinks()
		{
			// Note that this does not exhaustively reestablish the entire relations between color properties.
			// See EnsureColorLinks() and UpdateColorLinkForHands() separately.

			this.BreakColorLinksForArmsIfNeeded();
			this.UpdateColorLinkForHands();
		}

		private void BreakColorLinksForArmsIfNeeded()
		{
			// The model is written straight to the appearance, bypassing the ClothingModel setter,
			// so no arm color is saved and no links are re-applied.
			switch (this.ClothingModel)
			{
				case ClothingModel.LongSleeveShirt:
					if (this.ArmsColor != this.ShirtColor)
						this.Appearance.ClothingModel = ClothingModel.TShirtOverLongSleeveShirt;
					break;
				case ClothingModel.TShirt:
					if (this.ArmsColor != this.HandsColor)
						this.Appearance.ClothingModel = ClothingModel.TShirtOverLongSleeveShirt;
					break;
			}
		}

		private void UpdateColorLinkForHands()
		{
			// Writes the field, not the property, so the hand color is not touched and nothing is
			// redrawn.
			this.handsColorSameAsFace = this.HandsColor == this.HeadColor;
		}

		#endregion

		#region INotifyPropertyChanged Members

		public void OnChanged()
		{
			// The preview is rebuilt before notifying, so Height and Weight, which read the built
			// character, report the new values.
			this.skin.ApplyAppearance();
			this.scene.DrawAndPresent();

			// Every listed name is raised, because one setter can change several properties
			// through the color links and the rebuilt character.
			this.OnPropertyChanged("Gender");
			this.OnPropertyChanged("Height");
			this.OnPropertyChanged("FeetSizeScale");
			this.OnPropertyChanged("ArmsLengthScale");
			this.OnPropertyChanged("LegsLengthScale");
			this.OnPropertyChanged("ArmsColor");
			this.OnPropertyChanged("PantsColor");
			this.OnPropertyChanged("ClothingModel");
			this.OnPropertyChanged("ShirtLength");
			this.OnPropertyChanged("ShoesColor");
			this.OnPropertyChanged("ShoeSolesColor");
			this.OnPropertyChanged("HairColor");
			this.OnPropertyChanged("LongSleeveLength");
			this.OnPropertyChanged("ShortSleeveLength");
			this.OnPropertyChanged("ShirtColor");
			this.OnPropertyChanged("ChestSize");
			this.OnPropertyChanged("BustSize");
			this.OnPropertyChanged("WaistSize");
			this.OnPropertyChanged("HipsSize");
			this.OnPropertyChanged("BellySize");
			this.OnPropertyChanged("HandsColor");
			this.OnPropertyChanged("HeadColor");
			this.OnPropertyChanged("HandsColorSameAsFace");
			this.OnPropertyChanged("HeadSizeScale");
			this.OnPropertyChanged("ShouldersWidthScale");
			this.OnPropertyChanged("BodyMassIndex");
			this.OnPropertyChanged("Weight");
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			// Nothing is raised when no handler is attached.
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		#endregion

		#region Load/save

		public void Save(string path)
		{
			// FileMode.Create replaces an existing file.
			using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				this.skin.GetActiveAppearance().SaveToStream(stream);
				stream.Close();
			}
		}

		public void Load(string path)
		{
			ActorAppearance appearance;

			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				appearance = ActorAppearance.CreateFromStream(stream);
				stream.Close();
			}

			// A loaded file's clothing model wins: arm colors are forced to fit it rather than
			// changing the model.
			this.Load(appearance, true);
		}

		/// <summary>
		/// When clothingModelPriority is false, mismatched arm colors are kept and the model
		/// becomes TShirtOverLongSleeveShirt instead; the hands flag is taken from the new colors
		/// before either path runs.
		/// </summary>
		public void Load(ActorAppearance appearance, bool clothingModelPriority = false)
		{
			this.skin.SetActiveAppearance(appearance);
			this.UpdateColorLinkForHands();

			if (clothingModelPriority)
				this.EnsureColorLinks();
			else
				this.UpdateColorLinks();

			this.OnChanged();
		}

		#endregion
	}
}
