namespace App.Views {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Markup;

    using cytaRia;
    using evveTix.CharacterAnimation;
    using zensaNix;

    /// <summary>
    /// User Control "Actor Properties".
    /// </summary>
    public sealed class ClothingEditor : UserControl, IComponentConnector {
        private ExpandersStateHelper m_expandersStateHelper;
        private readonly ClothingOption[] m_clothingModelItems;
        private bool m_isExpanding;
        private Expander expanderActorProperties;
        private Expander expanderClothing;
        private Expander expanderPositioningOptions;
        private Slider longSleeveSlider;
        private Slider tShirtSlider;
        internal ChangeNotifyingControl modelViewer;
        private bool m_contentLoaded;

        /// <summary>
        /// Dependency Property "IsFemaleActor".
        /// </summary>
        public static readonly DependencyProperty IsFemaleActorProperty =
            DependencyProperty.Register("IsFemaleActor", typeof(bool), typeof(ClothingEditor), new PropertyMetadata(false));

        private EditorSession Actor {
            [DebuggerStepThrough]
            get { return (EditorSession)this.DataContext; }
        }

        private FrameworkElement m_parentForComboboxPopup;

        /// <summary>
        /// Gets the view element.
        /// </summary>
        /// <returns>FrameworkElement.</returns>
        public FrameworkElement GetView() {
            return m_parentForComboboxPopup;
        }


        /// <summary>
        /// Sets the view element.
        /// </summary>
        /// <param name="parent">View element</param>
        public void SetView(FrameworkElement parent) {
            this.m_parentForComboboxPopup = parent;
        }

        /// <summary>
        /// Gets or sets whether the actor is female.
        /// </summary>
        public bool IsFemaleActor {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsFemaleActorProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsFemaleActorProperty, value); }
        }

        private void CreateBindings() {
            var binding = new Binding();
            binding.Path = new PropertyPath("ActorProperties.Gender");
            binding.Converter = new GenderToFemaleConverter();
            binding.Mode = BindingMode.TwoWay;
            SetBinding(IsFemaleActorProperty, binding);
        }

        private sealed class GenderToFemaleConverter : IValueConverter {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
                Gender? gender = (Gender?)value;
                return gender == Gender.Female;
            }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
                bool? b = (bool?)value;
                return b == true ? Gender.Female : Gender.Male;
            }
        }

        public sealed class ClothingOption {
            public static readonly ClothingOption LongSleeveShirt
                = new ClothingOption(evveTix.CharacterAnimation.ClothingModel.LongSleeveShirt, "Long sleeve shirt", "Long sleeve shirt and jeans");
            public static readonly ClothingOption TShirt
                = new ClothingOption(evveTix.CharacterAnimation.ClothingModel.TShirt, "T-shirt", "T-shirt and pants");
            public static readonly ClothingOption TShirtOverLongSleeveShirt
                = new ClothingOption(evveTix.CharacterAnimation.ClothingModel.TShirtOverLongSleeveShirt, "T-shirt over long sleeve shirt", "T-shirt over long sleeve shirt and jeans");

            public ClothingModel ClothingModel {
                [DebuggerStepThrough]
                get { return this.m_model; }
            }

            public string Name {
                [DebuggerStepThrough]
                get { return this.m_name; }
            }

            public string Description {
                [DebuggerStepThrough]
                get { return this.m_description; }
            }

            private readonly ClothingModel m_model;
            private readonly string m_name;
            private readonly string m_description;
            private ClothingOption(ClothingModel model, string name, string description) {
                this.m_model = model;
                this.m_name = name;
                this.m_description = description;
            }
        }

        public IEnumerable<ClothingOption> ClothingOptions {
            [DebuggerStepThrough]
            get { return m_clothingModelItems; }
        }

        private void OnApplySceneClothingModel(object sender, ChangeNotifyingControl.SceneEventArgs e) {
            this.Actor.FinishBody();
            e.ApplyClothingModel(this.GetView());
            e.Scene = this.Actor.Scene;
        }

        private void OnDecrementHeight(object sender, RoutedEventArgs e) {
            float newValue = (float)Math.Round((this.Actor.ActorProperties.Height - 0.01f) * 100);
            this.Actor.ActorProperties.Height = (float)(0.01 * newValue);
        }

        private void OnIncrementHeight(object sender, RoutedEventArgs e) {
            float newValue = (float)Math.Round((this.Actor.ActorProperties.Height + 0.01f) * 100);
            this.Actor.ActorProperties.Height = (float)(0.01 * newValue);
        }

        private void OnSuppressExpanders(object sender, DependencyPropertyChangedEventArgs e) {
            // make sure we didn't leave the expander expanded while it is not visible.
            if (this.expanderPositioningOptions.Visibility != Visibility.Visible) {
                this.expanderPositioningOptions.IsExpanded = false;
            }
        }

        private void OnClothingModelChanged(object sender, SelectionChangedEventArgs e) {
            this.longSleeveSlider.IsEnabled = !(this.Actor.ActorProperties.ClothingModel == ClothingModel.TShirt);
            this.tShirtSlider.IsEnabled = !(this.Actor.ActorProperties.ClothingModel == ClothingModel.LongSleeveShirt);
            this.modelViewer.IsEnabled = this.Actor.ActorProperties.ClothingModel == ClothingModel.TShirtOverLongSleeveShirt;
        }

        private void OnSaveClicked(object sender, RoutedEventArgs e) {
            bool? result = null;
            string fileName = null;
            using (ExportDialog fileDialog = ExportDialog.Create<FileType>(FileTypes.ActorProperties, "Select the file to save actor properties to...")) {
                fileDialog.SetFileName(FileTypes.ActorPropertiesFile.SetExtension(this.Actor.GetName(null)));
                result = fileDialog.ShowDialog(Window.GetWindow(this));
                fileName = fileDialog.GetFileName();
            }
            if (result == true) {
                this.Actor.ActorProperties.Save(fileName);
            }
        }

        private void OnLoadClicked(object sender, RoutedEventArgs e) {
            bool? result = null;
            string fileName = null;
            using (FileSelectionDialog fileDialog = FileSelectionDialog.Create<FileType>(FileTypes.ActorProperties, "Select the file to load actor properties from...")) {
                result = fileDialog.ShowDialog(Window.GetWindow(this));
                fileName = fileDialog.GetFileName();
            }
            if (result == true) {
                LoadActor(fileName);
            }
        }

        public void LoadActor(string fileName) {
            try {
                this.Actor.ActorProperties.Load(fileName);
            } catch (Exception e) {
                string message = string.Format(Strings.IO_FileExceptionFormat, fileName, e.UnwrapOne().Message);
                DialogService.ShowMessage(
                        Window.GetWindow(this),
                        Strings.IO_FileExceptionTitle,
                        message);
                return;
            }
        }

        private void OnExpanderHelperExpanded(object sender, RoutedEventArgs e) {
            if (this.m_isExpanding || m_expandersStateHelper == null) {
                return;
            }
            Expander expander = (Expander)sender;

            // This recursion level control helps avoid infinite call loops.
            this.m_isExpanding = true;
            this.m_expandersStateHelper.ToggleExpander(expander);
            this.m_isExpanding = false;
        }

        #region IComponentConnector implementation

        /// <summary>
        /// Root element.
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.m_contentLoaded) {
                return;
            }
            this.m_contentLoaded = true;
            Uri xamlUri = new Uri("PlayerProject/ActorProperties/ActorPropertiesUC.xaml", UriKind.Relative);
            Application.LoadComponent(this, xamlUri);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                ((Button)target).Click += new RoutedEventHandler(OnLoadClicked);
                return;
            case 2:
                ((Button)target).Click += new RoutedEventHandler(OnSaveClicked);
                return;
            case 3:
                ((RepeatButton)target).Click += new RoutedEventHandler(OnDecrementHeight);
                return;
            case 4:
                ((RepeatButton)target).Click += new RoutedEventHandler(OnIncrementHeight);
                return;
            case 5:
                this.expanderActorProperties = (Expander)target;
                return;
            case 6:
                this.expanderClothing = (Expander)target;
                this.expanderClothing.Expanded += new RoutedEventHandler(OnExpanderHelperExpanded);
                return;
            case 7:
                this.expanderPositioningOptions = (Expander)target;
                this.expanderPositioningOptions.Expanded += new RoutedEventHandler(OnExpanderHelperExpanded);
                this.expanderPositioningOptions.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnSuppressExpanders);
                return;
            case 8:
                ((ComboBox)target).SelectionChanged += new SelectionChangedEventHandler(OnClothingModelChanged);
                return;
            case 9:
                this.longSleeveSlider = (Slider)target;
                return;
            case 10:
                this.tShirtSlider = (Slider)target;
                return;
            case 11:
                ((ChangeNotifyingControl)target).AddSceneHandler(new EventHandler<ChangeNotifyingControl.SceneEventArgs>(OnApplySceneClothingModel));
                return;
            case 12:
                this.modelViewer = (ChangeNotifyingControl)target;
                this.modelViewer.AddSceneHandler(new EventHandler<ChangeNotifyingControl.SceneEventArgs>(OnApplySceneClothingModel));
                return;
            case 13:
            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
                ((ChangeNotifyingControl)target).AddSceneHandler(new EventHandler<ChangeNotifyingControl.SceneEventArgs>(OnApplySceneClothingModel));
                return;
            }
            this.m_contentLoaded = true;
        }
        #endregion
    }
}
