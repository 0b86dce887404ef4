/*
 * A user control edits the actor properties held by a MocapContext in DataContext: clothing model,
 * height and gender, plus saving and loading actor files. It also has eight preview viewports and
 * two expanders whose state a helper coordinates. A preview's update stops all tracking and
 * receives the context's scene and the host element, which comes from SetHostElement. A loading
 * window keeps a static current instance, and closing the current one makes its previous window
 * current again. Most of the loading window's handlers pass their arguments to
 * ScriptResources.kke().dcs under a string key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using cytaRia;
using evveTix.CharacterAnimation;
using zensaNix;

namespace ActorWardrobe
{
    /// <summary>
    /// Interaction logic for ClothingPanel.xaml
    /// </summary>
    public sealed partial class ClothingPanel : System.Windows.Controls.UserControl
    {
        private ExpandersStateHelper expandersState;
        private FrameworkElement hostElement;
        private bool isTogglingExpander;
        public ClothingPanel()
        {
            this.InitializeComponent();

            // All eight previews share one handler, so each of them receives the same scene and
            // host element.
            foreach (ActorViewport viewport in new[] { Preview1, LayeredClothingPreview, Preview3, Preview4, Preview5, Preview6, Preview7, Preview8 })
                viewport.adje(Viewport_Update);

            expandersState = new ExpandersStateHelper();
            // Indices 0 and 1 identify the two expanders inside the helper.
            expandersState.Register(Expander1, 0);
            expandersState.Register(Expander2, 1);

            BindGender();
        }

        /// <summary>
        /// These static values hide the inherited MinHeight and MaxHeight. They only bound the
        /// actor's height in ChangeHeight and do not limit the control's layout size.
        /// </summary>
        public new static readonly double MinHeight = 0.5;
        public new static readonly double MaxHeight = 2.5;

        /// <summary>
        /// Casts directly, so every handler that calls this needs a MocapContext as DataContext.
        /// </summary>
        private evveTix.MotionCapture.MocapContext GetContext() { return (evveTix.MotionCapture.MocapContext)DataContext; }

        public FrameworkElement GetHostElement() { return hostElement; }
        public void SetHostElement(FrameworkElement fe) { hostElement = fe; }

        public static readonly DependencyProperty IsFemaleActorProperty = DependencyProperty.Register(StringLookup.cpr(-2113641795), typeof(bool), typeof(ClothingPanel), new PropertyMetadata(false));
        public bool IsFemaleActor { get { return (bool)GetValue(IsFemaleActorProperty); } set { SetValue(IsFemaleActorProperty, value); } }

        private void BindGender()
        {
            // Two-way, so setting IsFemaleActor writes a Gender back to the source path named by
            // the lookup string.
            var binding = new Binding { Path = new PropertyPath(StringLookup.cpr(-2113641839)), Converter = new ClothingPanel.GenderToBoolConverter(), Mode = BindingMode.TwoWay };
            SetBinding(IsFemaleActorProperty, binding);
        }

        /// <summary>
        /// ClothingOptions yields the options in this order.
        /// </summary>
        private readonly ClothingOption[] clothingOptions = new[] { ClothingOption.LongSleeveShirt, ClothingOption.TShirt, ClothingOption.TShirtOverLongSleeveShirt };
        public IEnumerable<ClothingOption> ClothingOptions { get { return clothingOptions; } }

        private void ClothingModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The hard slider is disabled only for TShirt, and the soft slider only for the enum's
            // zero value. The layered preview is enabled only for TShirtOverLongSleeveShirt.
            HardSlider.IsEnabled = GetContext().ActorProperties.ClothingModel != ClothingModel.TShirt;
            SoftSlider.IsEnabled = GetContext().ActorProperties.ClothingModel != default(ClothingModel);
            LayeredClothingPreview.IsEnabled = GetContext().ActorProperties.ClothingModel == ClothingModel.TShirtOverLongSleeveShirt;
        }

        private void Viewport_Update(object sender, ActorViewport.ViewportUpdateArgs args)
        {
            GetContext().StopAllTracking();
            // hostElement is null until SetHostElement is called, and the value is passed on as it
            // is.
            args.adjv(GetHostElement());
            args.Scene = GetContext().Scene;
        }

        private void HeightDown_Click(object sender, RoutedEventArgs e) { ChangeHeight(-0.01f); }
        private void HeightUp_Click(object sender, RoutedEventArgs e) { ChangeHeight(0.01f); }

        private void ChangeHeight(float df)
        {
            // Rounds to two places so repeated 0.01 steps don't drift, then clamps. For example,
            // 1.75 + 0.01 gives 1.76, while 2.50 + 0.01 gives 2.51, which is clamped back to 2.5.
            double h = Math.Round(GetContext().ActorProperties.Height + df, 2);
            double h_n = Math.Max(MinHeight, Math.Min(MaxHeight, h));
            GetContext().ActorProperties.Height = (float)h_n;
        }

        private void SaveActor_Click(object sender, RoutedEventArgs e)
        {
            bool? result; string path;
            // The dialog is disposed before saving, so its result and path are copied into locals
            // first. Only a true result saves; false or null does nothing.
            using (var dialog = FileSaveDialog.rar<FileType>(FileDialogs.kmh, StringLookup.cpr(-2113641748)))
            {
                dialog.rat(FileDialogs.kmf.SetExtension(GetContext().GetClipDescription(null)));
                result = dialog.rbe(Window.GetWindow(this));
                path = dialog.ras();
            }

            if (result == true) GetContext().ActorProperties.Save(path);
        }

        private void LoadActor_Click(object sender, RoutedEventArgs e)
        {
            bool? result; string path;
            using (var dialog = FileOpenDialog.mso<FileType>(FileDialogs.kmh, StringLookup.cpr(-2113641951)))
            {
                result = dialog.msv(Window.GetWindow(this));
                path = dialog.msp();
            }

            if (result == true) LoadActorFile(path);
        }

        public void LoadActorFile(string fileName)
        {
            try
            {
                // Any exception from Load is caught and shown instead of propagating. The message
                // uses the file name and the message of ee after one UnwrapOne step.
                GetContext().ActorProperties.Load(fileName);
            }
            catch (Exception ee)
            {
                string message = string.Format(StringLookup.cpr(-2113641961), fileName, cytaRia.ExceptionExtensions.UnwrapOne(ee).Message);
                Window owner = Window.GetWindow(this); string title = StringLookup.cpr(-2113641863);
                MessageDialogs.eny(owner, title, message);
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // ToggleExpander can change other expanders and raise Expanded again, and the flag
            // makes those nested events return at once. expandersState is also still null while
            // InitializeComponent runs, before the constructor assigns it.
            if (isTogglingExpander || (object)expandersState == null) return;

            Expander exp = (Expander)sender;

            isTogglingExpander = true;
            expandersState.ToggleExpander(exp);
            isTogglingExpander = false;
        }

        private void Expander2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden and Collapsed both count as not visible, so hiding Expander2 in either way
            // also collapses it.
            if (Expander2.Visibility != Visibility.Visible)
                Expander2.IsExpanded = false;
        }

        private sealed class GenderToBoolConverter : IValueConverter
        {
            /// <summary>
            /// A null gender and any gender other than Female both give false.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                Gender? gender = (Gender?)value;
                return gender == Gender.Female;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                bool? isFemale = (bool?)value;
                // true maps to Female, while false or null maps to default(Gender), the enum's
                // zero value.
                return isFemale == true ? Gender.Female : default(Gender);
            }
        }

        /// <summary>
        /// The private constructor limits options to the three static instances, each pairing a
        /// ClothingModel with a display name and a description.
        /// </summary>
        public sealed class ClothingOption
        {
            private readonly ClothingModel model;
            private readonly string name;
            private readonly string description;

            private ClothingOption(ClothingModel model, string name, string description)
            {
                this.model = model;
                this.name = name;
                this.description = description;
            }

            public static readonly ClothingOption LongSleeveShirt = new ClothingOption(ClothingModel.LongSleeveShirt, StringLookup.cpr(-2113641492), StringLookup.cpr(-2113641532));
            public static readonly ClothingOption TShirt = new ClothingOption(ClothingModel.TShirt, StringLookup.cpr(-2113641684), StringLookup.cpr(-2113641670));
            public static readonly ClothingOption TShirtOverLongSleeveShirt = new ClothingOption(ClothingModel.TShirtOverLongSleeveShirt, StringLookup.cpr(-2113641630), StringLookup.cpr(-2113641655));

            public ClothingModel Model { get { return model; } }
            public string Name { get { return name; } }
            public string Description { get { return description; } }
        }
    }

    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public sealed partial class LoadingWindow : System.Windows.Window
    {
        private Action action;
        private Exception error;
        private bool closeAllowed;
        private LoadingWindow previous;
        private int runCount;

        public LoadingWindow()
        {
            this.InitializeComponent();
            this.Opacity = 0;

            this.Progress.aefz(this.Progress_Finished);
        }

        /// <summary>
        /// GetInstance and CloseWindow read or replace this only while holding syncRoot.
        /// </summary>
        private static LoadingWindow instance;
        private static readonly Object syncRoot = new Object();

        public static LoadingWindow GetInstance()
        {
            lock (syncRoot)
            {
                return instance;
            }
        }

        /// <summary>
        /// Forwards the window, sender and event args to ScriptResources.kke().dcs with a key
        /// string and ScriptResources.kkf(). The other handlers that call dcs follow the same
        /// pattern.
        /// </summary>
        private void Progress_Finished(object sender, EventArgs e)
        {
            ScriptResources.kke().dcs(ScriptResources.kkf(), "A.YE/Unsrd", new object[] { this, sender, e });
        }

        public static void ShowAndRun(Action action, string message, bool option1, bool option2)
        {
            ScriptResources.kke().dcs(ScriptResources.kkf(), "X;7J(Unsrd", new object[] { action, message, option1, option2 });
        }

        private void OnActionCompleted(IAsyncResult result)
        {
            ScriptResources.kke().dcs(ScriptResources.kkf(), "GoNEOUnsrd", new object[] { this, result });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScriptResources.kke().dcs(ScriptResources.kkf(), "a<.(MUnsrd", new object[] { this, sender, e });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ScriptResources.kke().dcs(ScriptResources.kkf(), "b@.'=Unsrd", new object[] { this, e });
        }

        private void CloseWindow()
        {
            Progress.aefx();
            // Set before Close, so it already reads true while OnClosing runs inside that call.
            closeAllowed = true;
            Close();
            // Only the current instance hands the slot back to its previous window, and a window
            // that is not current leaves instance untouched. previous is cleared so the closed
            // window no longer holds that reference.
            lock (syncRoot)
            {
                if (instance == this)
                {
                    instance = previous;
                    previous = null;
                }
            }
        }
    }
}
