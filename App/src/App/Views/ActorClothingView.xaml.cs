/*
 * A WPF user control for editing an actor's body and clothing settings, all held in the
 * ActorProperties of the MotionCaptureSession that serves as its DataContext. The constructor
 * wires eight color pickers, registers two expanders with a helper that coordinates them, and
 * binds the session's gender two-way into IsFemaleActor through a converter. Height buttons change
 * the session's height in steps of 0.01, rounded and clamped. Choosing a clothing model enables or
 * disables the matching controls, and save and load go through file dialogs. Scene picking needs
 * SetContentHost to have been called first, or the pick target is null.
 */
using cytaRia;
using evveTix.CharacterAnimation;
using zensaNix;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ActorClothingView.xaml
    /// </summary>
    public sealed partial class ActorClothingView : UserControl
    {
        /// <summary>
        /// A bool dependency property that defaults to false; its registered name comes from a
        /// resource string.
        /// </summary>
        public static readonly DependencyProperty IsFemaleActorProperty =
            DependencyProperty.Register(ResourceStrings4.GetString(-194597412), typeof(bool), typeof(ActorClothingView),
            new PropertyMetadata(false));

        /// <summary>
        /// Because these are declared new, MinHeight and MaxHeight inside this class mean these
        /// static actor height bounds used by ChangeHeight, not the layout properties inherited
        /// from FrameworkElement.
        /// </summary>
        public static readonly new double MinHeight = 0.5;
        public static readonly new double MaxHeight = 2.5;

        /// <summary>
        /// Set in the constructor, so the null check in OnExpanderExpanded only matters for events
        /// raised before that point.
        /// </summary>
        private ExpandersStateHelper expandersStateHelper;

        /// <summary>
        /// Stays null until SetContentHost is called; OnScenePicked passes it to each pick as the
        /// target.
        /// </summary>
        private FrameworkElement contentHost = null;

        /// <summary>
        /// A reentrancy guard: Expanded events raised while the helper is toggling are ignored
        /// instead of calling the helper again.
        /// </summary>
        private bool isTogglingExpander = false;

        public FrameworkElement GetContentHost() => contentHost;
        public void SetContentHost(FrameworkElement host) => contentHost = host;

        /// <summary>
        /// Aktorius yra moteriskas?
        /// </summary>
        public bool IsFemaleActor
        {
            get { return (bool)GetValue(IsFemaleActorProperty); }
            set { SetValue(IsFemaleActorProperty, value); }
        }

        /// <summary>
        /// The binding has no explicit source, so it resolves against DataContext. Because it is
        /// TwoWay, setting IsFemaleActor writes Female or Male back to the session.
        /// </summary>
        private void BindGender()
        {
            var binding = new Binding()
            {
                Path = new PropertyPath(ResourceStrings4.GetString(-194597408)),
                Converter = new GenderToBoolConverter(),
                Mode = BindingMode.TwoWay
            };
            SetBinding(IsFemaleActorProperty, binding);
        }

        /// <summary>
        /// Only the three static instances can exist, since the constructor is private; each pairs
        /// a model with a display name and description from resources.
        /// </summary>
        public sealed class ClothingOption
        {
            public static readonly ClothingOption LongSleeveOption = new ClothingOption(ClothingModel.LongSleeveShirt, ResourceStrings4.GetString(-194597619), ResourceStrings4.GetString(-194597611));
            public static readonly ClothingOption TShirtOption = new ClothingOption(ClothingModel.TShirt, ResourceStrings4.GetString(-194597555), ResourceStrings4.GetString(-194597541));
            public static readonly ClothingOption TShirtOverLongSleeveOption = new ClothingOption(ClothingModel.TShirtOverLongSleeveShirt, ResourceStrings4.GetString(-194597517), ResourceStrings4.GetString(-194597464));
            private readonly ClothingModel model;
            private readonly string name;
            private readonly string description;
            public ClothingModel Model => model;
            public string Name => name;
            public string Description => description;
            private ClothingOption(ClothingModel model, string name, string description)
            {
                this.model = model; this.name = name; this.description = description;
            }
        }
        /// <summary>
        /// This order is the order in which ClothingOptions exposes the choices.
        /// </summary>
        private readonly ClothingOption[] clothingOptions = new[] { ClothingOption.LongSleeveOption, ClothingOption.TShirtOption, ClothingOption.TShirtOverLongSleeveOption, };
        /// <summary>
        /// Galimi aprangos modeliai
        /// </summary>
        public IEnumerable<ClothingOption> ClothingOptions => clothingOptions;

        public ActorClothingView()
        {
            InitializeComponent();

            // All eight pickers share one handler, so any of them starts a scene pick the same
            // way.
            foreach (var picker in new[] { colorPicker1, underShirtColorPicker, colorPicker2, colorPicker3, colorPicker4, colorPicker5, colorPicker6, colorPicker7 })
            {
                picker.AddScenePicked(OnScenePicked);
            }

            // paveldimumas nepasiveda vien pagal InheritanceBehavior... (tik ObjectInstance)
            NameScope.SetNameScope(genderMenu, NameScope.GetNameScope(this));

            expandersStateHelper = new ExpandersStateHelper();
            // The indexes 0 and 1 identify the body and clothing expanders to the helper.
            expandersStateHelper.Register(bodyExpander, 0);
            expandersStateHelper.Register(clothingExpander, 1);

            // Called after InitializeComponent, once the control exists to receive the binding.
            BindGender();
        }

        /// <summary>
        /// Reads the current model from the session rather than from the event arguments.
        /// </summary>
        private void OnClothingModelChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Sleeves can be adjusted for every model except TShirt, and the clothing slider for
            // every model except LongSleeveShirt.
            sleeveSlider.IsEnabled = GetSession().ActorProperties.ClothingModel != ClothingModel.TShirt;
            clothingSlider.IsEnabled = GetSession().ActorProperties.ClothingModel != ClothingModel.LongSleeveShirt;

            // The undershirt color only applies when a T-shirt is worn over a long-sleeve shirt.
            underShirtColorPicker.IsEnabled = GetSession().ActorProperties.ClothingModel == ClothingModel.TShirtOverLongSleeveShirt;
        }

        private void OnScenePicked(object sender, ColorPickerControl.ScenePickedEventArgs e)
        {
            // Session tracking is stopped before the picker takes the scene.
            GetSession().StopTracking();

            e.SetTarget(GetContentHost());
            e.Scene = GetSession().Scene;
        }

        private void OnDecreaseHeightClick(object sender, RoutedEventArgs e)
        {
            ChangeHeight(-0.01f);
        }

        private void OnIncreaseHeightClick(object sender, RoutedEventArgs e)
        {
            ChangeHeight(0.01f);
        }

        /// <summary>
        /// Example: at 2.50 an increase gives 2.51, which is clamped to 2.5; at 0.50 a decrease
        /// gives 0.49, which is clamped to 0.5. Rounding to two decimals stops float error from
        /// building up over repeated clicks.
        /// </summary>
        private void ChangeHeight(float heightDelta)
        {
            var height = Math.Round(GetSession().ActorProperties.Height + heightDelta, 2);
            var newValue = Math.Max(MinHeight, Math.Min(MaxHeight, height));
            GetSession().ActorProperties.Height = (float)newValue;
        }

        private void OnClothingExpanderVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A hidden clothing expander is also collapsed, so it is closed when it next appears.
            if (clothingExpander.Visibility != Visibility.Visible)
            {
                clothingExpander.IsExpanded = false;
            }
        }

        private void OnSaveActorClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            // The result and file name are copied out inside the using block so the dialog is
            // disposed before anything is saved.
            using (var dialog = FileSaveDialogWrapper.Create(ModelFileTypes.SupportedFileTypes, ResourceStrings4.GetString(-194597875)))
            {
                // The initial directory is given the session's clip description with the mesh file
                // type's extension applied.
                dialog.SetInitialDirectory(ModelFileTypes.MeshFileType.SetExtension(GetSession().GetClipDescription(null)));
                result = dialog.ShowDialog(Window.GetWindow(this));
                fileName = dialog.GetFileName();
            }
            // The result is a bool?, so only an explicit true saves; false or null does nothing.
            if (result == true)
            {
                GetSession().ActorProperties.Save(fileName);
            }
        }

        private void OnLoadActorClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            using (var dialog = FileOpenDialogWrapper.Create(ModelFileTypes.SupportedFileTypes, ResourceStrings4.GetString(-194597840)))
            {
                result = dialog.ShowDialog(Window.GetWindow(this));
                fileName = dialog.GetFileName();
            }
            if (result == true)
            {
                LoadActor(fileName);
            }
        }

        /// <summary>
        /// Public, so callers can load a file without the dialog. Load failures are not rethrown;
        /// they are shown in an error dialog with the file name and the message of the exception
        /// returned by UnwrapOne.
        /// </summary>
        public void LoadActor(string fileName)
        {
            try
            {
                GetSession().ActorProperties.Load(fileName);
            }
            catch (Exception ex)
            {
                var message = string.Format(ResourceStrings4.GetString(-194597786), fileName, ex.UnwrapOne().Message);
                global::MessageDialog.ShowError(Window.GetWindow(this), ResourceStrings4.GetString(-194597736), message);
            }
        }

        private void OnExpanderExpanded(object sender, RoutedEventArgs e)
        {
            if (isTogglingExpander || expandersStateHelper == null)
            {
                return;
            }
            Expander expander = (Expander)sender;
            isTogglingExpander = true;
            expandersStateHelper.ToggleExpander(expander);
            isTogglingExpander = false;
        }

        /// <summary>
        /// A DataContext of another type throws InvalidCastException here; a null DataContext
        /// returns null, and the caller's member access then throws.
        /// </summary>
        private MotionCaptureSession GetSession() => (MotionCaptureSession)DataContext;

        private sealed class GenderToBoolConverter : IValueConverter
        {
            /// <summary>
            /// Convert maps null to false, Female to true and any other gender to false.
            /// ConvertBack maps true to Female and false or null to Male.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value == null ? false : ((Gender?)value).GetValueOrDefault() == Gender.Female;
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => ((bool?)value).GetValueOrDefault() ? Gender.Female : Gender.Male;
        }
    }
}
