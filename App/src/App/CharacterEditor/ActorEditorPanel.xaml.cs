/*
 * Edits the actor of the EditorDocument held in DataContext. Gender goes through a two-way binding
 * on IsFemaleActor, height through clamped step buttons, and the shirt model through a fixed list
 * of ClothingOption values. The actor's properties are saved and loaded through file dialogs.
 * Choosing a shirt model enables or disables the height slider, the main shirt slider and the
 * scene view. Scene render requests rebuild the document's scene and aim screenshots at the
 * element given to SetViewportElement, while the two registered expanders are toggled through a
 * shared helper whenever one expands.
 */
namespace App.CharacterEditor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using cytaRia;
    using evveTix.CharacterAnimation;
    using zensaNix;

    /// <summary>
    /// Interaction logic for ActorEditorPanel.xaml
    /// </summary>
    public sealed partial class ActorEditorPanel
    {
        /// <summary>
        /// Minimum allowed Actor's height in meters
        /// </summary>
        public static new readonly Double MinHeight = 0.5d;

        /// <summary>
        /// Maximum allowed Actor's height in meters
        /// </summary>
        public static new readonly Double MaxHeight = 2.5d;

        /// <summary>
        /// Binding for IsFemaleActor property
        /// </summary>
        public static readonly DependencyProperty IsFemaleActorProperty = DependencyProperty.Register(
            "IsFemaleActor", typeof(Boolean), typeof(ActorEditorPanel),
            new PropertyMetadata(false));

        /// <summary>
        /// Holds the two expanders registered in the constructor; OnExpanderExpanded checks it for
        /// null so an Expanded event arriving before it is assigned does nothing.
        /// </summary>
        private ExpandersStateHelper expandersStateHelper;

        /// <summary>
        /// FrameworkElement for rendering
        /// </summary>
        private FrameworkElement target;
        /// <summary>
        /// True only while ToggleExpander runs, so any Expanded event raised during that call
        /// returns at once instead of toggling again.
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// Constructor
        /// </summary>
        public ActorEditorPanel()
        {
            InitializeComponent();

            // Registers the suit and motion capture expanders under indices 0 and 1; this must
            // follow InitializeComponent, which creates those named elements.
            expandersStateHelper = new ExpandersStateHelper();
            expandersStateHelper.Register(suitExpander, 0);
            expandersStateHelper.Register(motionCaptureExpander, 1);

            // The binding has no explicit source, so its path resolves against whatever
            // DataContext is present now or assigned later.
            SetUpBindings();
        }

        /// <summary>
        /// Casts DataContext to EditorDocument; every handler below reads through it, so they all
        /// expect the panel's DataContext to be an EditorDocument.
        /// </summary>
        private EditorDocument Document
        {
            get { return (EditorDocument)DataContext; }
        }

        /// <summary>
        /// Returns view on what actor will be drawn
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetViewportElement()
        {
            return target;
        }

        /// <summary>
        /// Set view to draw the actor
        /// </summary>
        public void SetViewportElement(FrameworkElement control)
        {
            // Stores the element that OnSceneRenderRequested hands out as the screenshot target;
            // until this is called that target is null.
            target = control;
        }

        /// <summary>
        /// Defines if actor has female model
        /// </summary>
        public Boolean IsFemaleActor
        {
            get { return (Boolean)GetValue(IsFemaleActorProperty); }
            set { SetValue(IsFemaleActorProperty, value); }
        }

        private void SetUpBindings()
        {
            // Links ActorProperties.Gender in the DataContext to IsFemaleActor in both directions:
            // Female shows as true and anything else as false, and true writes back Female while
            // false writes Male.
            Binding b = new Binding
            {
                Path = new PropertyPath("ActorProperties.Gender"),
                Converter = new GenderToBoolConverter(),
                Mode = BindingMode.TwoWay
            };

            SetBinding(IsFemaleActorProperty, b);
        }

        private sealed class GenderToBoolConverter : IValueConverter
        {
            public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
            {
                // A null gender compares unequal to Female, so an unset gender shows as false.
                Gender? g = (Gender?)value;
                Boolean result = g == Gender.Female;
                return result;
            }

            public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
            {
                // Null and false both write Male, so the write-back never leaves the gender unset.
                return (Boolean?)value == true ? Gender.Female : Gender.Male;
            }
        }

        /// <summary>
        /// This array contains all possible shirt models.
        /// </summary>
        private readonly ClothingOption[] clothingOptions = new ClothingOption[]
        {
            ClothingOption.LongSleeveShirt,
            ClothingOption.TShirt,
            ClothingOption.TShirtOverLongSleeveShirt
        };

        /// <summary>
        /// Fixed set of shirt choices, each pairing a ClothingModel with a name and description
        /// from StringTable; the private constructor limits instances to the three static fields.
        /// </summary>
        public sealed class ClothingOption
        {
            public static readonly ClothingOption LongSleeveShirt =
                new ClothingOption(
                    ClothingModel.LongSleeveShirt,
                    StringTable.dmm(-271350210),
                    StringTable.dmm(-271350250));

            public static readonly ClothingOption TShirt =
                new ClothingOption(
                    ClothingModel.TShirt,
                    StringTable.dmm(-271350018),
                    StringTable.dmm(-271350068));

            public static readonly ClothingOption TShirtOverLongSleeveShirt =
                new ClothingOption(
                    ClothingModel.TShirtOverLongSleeveShirt,
                    StringTable.dmm(-271350092),
                    StringTable.dmm(-271350125));

            private readonly ClothingModel model;
            private readonly string name;
            private readonly string description;

            private ClothingOption(ClothingModel model, String name, String description)
            {
                this.model = model;
                this.name = name;
                this.description = description;
            }

            public ClothingModel ClothingModel
            {
                get { return model; }
            }

            public String Name
            {
                get { return name; }
            }

            public String Description
            {
                get { return description; }
            }
        }

        /// <summary>
        /// Gets all possible shirt models.
        /// </summary>
        public IEnumerable<ClothingOption> ClothingOptions
        {
            // Exposes the array as IEnumerable so bound lists see the three options in declared
            // order.
            get { return clothingOptions; }
        }

        /// <summary>
        /// Reads the model from ActorProperties rather than from the selection arguments.
        /// </summary>
        private void OnClothingModelChanged(Object sender, SelectionChangedEventArgs args)
        {
            // Worked cases: TShirt disables the height slider and scene view; LongSleeveShirt
            // disables the main shirt slider and scene view; TShirtOverLongSleeveShirt enables all
            // three.
            heightSlider.IsEnabled = !(Document.ActorProperties.ClothingModel == ClothingModel.TShirt);
            mainShirtSlider.IsEnabled = Document.ActorProperties.ClothingModel != ClothingModel.LongSleeveShirt;
            sceneView.IsEnabled = (Document.ActorProperties.ClothingModel == ClothingModel.TShirtOverLongSleeveShirt);
        }

        private void OnSceneRenderRequested(Object o, SceneView.SceneEventArgs e)
        {
            // Rebuilds the scene first so the scene handed back reflects the current actor
            // properties.
            Document.UpdateScene();
            e.SetScreenShotTarget(GetViewportElement());
            e.Scene = Document.Scene;
        }

        private void OnHeightDecreaseClick(Object sender, RoutedEventArgs e)
        {
            UpdateHeight(-0.01f);
        }

        private void OnHeightIncreaseClick(Object sender, RoutedEventArgs e)
        {
            UpdateHeight(0.01f);
        }

        private void UpdateHeight(Single offset)
        {
            // Adds the step, then rounds to two decimals so repeated float steps don't accumulate
            // error, e.g. 1.75 plus 0.01 gives 1.76.
            Double newHeight = Math.Round(Document.ActorProperties.Height + offset, 2);
            // Uses this class's static MinHeight and MaxHeight, which hide the inherited layout
            // properties: at 2.50 a step up gives 2.51, clamped to 2.5; at 0.50 a step down gives
            // 0.49, clamped to 0.5.
            Double boundHeight = Math.Max(MinHeight, Math.Min(MaxHeight, newHeight));
            Document.ActorProperties.Height = (Single)boundHeight;
        }

        /// <summary>
        /// Collapses motion capture expander when it becomes hidden
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (motionCaptureExpander.Visibility != Visibility.Visible)
            {
                motionCaptureExpander.IsExpanded = false;
            }
        }

        private void OnSaveActorClick(Object sender, RoutedEventArgs e)
        {
            Boolean? answer;
            String path;

            // Answer and path are read inside the using block before the dialog is disposed; the
            // path is read even on cancel, but only a true answer saves, so false and null both
            // mean no save.
            using (FileSaveDialog dialog = FileSaveDialog.Create<FileType>(
                FileDialogFilters2.ActorFiles,
                StringTable.dmm(-271351490)))
            {
                // Suggests the document's default file name with the actor file extension applied.
                dialog.SetFileName(FileDialogFilters2.ActorFile.SetExtension(Document.GetDefaultFileName(null)));
                answer = dialog.ShowDialog(Window.GetWindow(this));
                path = dialog.GetFileName();
            }

            if (answer == true)
            {
                Document.ActorProperties.Save(path);
            }
        }

        private void OnLoadActorClick(Object sender, RoutedEventArgs e)
        {
            Boolean? answer;
            String path;

            using (FileOpenDialog dialog = FileOpenDialog.Create<FileType>(
                FileDialogFilters2.ActorFiles,
                StringTable.dmm(-271351317)))
            {
                // Same pattern as saving: a true answer is the only case that leads to LoadActor.
                answer = dialog.ShowDialog(Window.GetWindow(this));
                path = dialog.GetFileName();
            }

            if (answer == true)
            {
                LoadActor(path);
            }
        }

        /// <summary>
        /// Loads actor properties from given path
        /// </summary>
        /// <param name="path">Path to a character file</param>
        public void LoadActor(String path)
        {
            // Any exception from Load is shown in an error dialog owned by this panel's window
            // instead of propagating; the formatted text receives the path and the message of
            // ex.UnwrapOne().
            try
            {
                Document.ActorProperties.Load(path);
            }
            catch (Exception ex)
            {
                String message = String.Format(StringTable.dmm(-271351391), path, ex.UnwrapOne().Message);
                DialogHelper.ShowError(Window.GetWindow(this), StringTable.dmm(-271351421), message);
            }
        }

        #region Expanders Behavior (accordion style)

        private void OnExpanderExpanded(Object sender, RoutedEventArgs e)
        {
            // Some code was already called and we entered recursion.
            if (isBusy || Object.ReferenceEquals(expandersStateHelper, null))
            {
                return;
            }

            Expander on = (Expander)sender;
            // Sets isBusy around the helper call so the guard above drops Expanded events raised
            // while the expanded sender is being passed to ToggleExpander.
            isBusy = true;
            expandersStateHelper.ToggleExpander(on);
            isBusy = false;
        }

        #endregion Expanders Behavior (accordion style)
    }
}
