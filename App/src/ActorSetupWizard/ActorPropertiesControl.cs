using cytaRia;
using evveTix.CharacterAnimation;
using zensaNix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
namespace ActorSetupWizard
{
    public sealed class ActorPropertiesControl : UserControl, System.Windows.Markup.IComponentConnector
    {
        public static readonly double MinHeight = 0.5;
        public static readonly double MaxHeight = 2.5;
        public static readonly DependencyProperty IsFemaleActorProperty = DependencyProperty.Register("IsFemaleActor", typeof(bool), typeof(ActorPropertiesControl), new PropertyMetadata(false));

        private ExpandersStateHelper expanderStates;

        private FrameworkElement contentElement;

        private bool isTogglingExpander;

        private ActorEditor actorEditor;

        private ContextMenu contextMenu;

        private Expander firstExpander;

        private Expander secondExpander;

        private Expander thirdExpander;

        private Slider longSleeveSlider;

        private Slider tShirtSlider;

        internal SceneColorPicker sceneViewer;

        private bool contentLoaded;

        private readonly ClothingOption[] clothingOptions = new ClothingOption[3]
        {
            ClothingOption.LongSleeveShirt,
            ClothingOption.TShirt,
            ClothingOption.TShirtOverLongSleeveShirt
        };

        public ActorPropertiesControl()
        {
            InitializeComponent();
            NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
            expanderStates = new ExpandersStateHelper();
            expanderStates.Register(secondExpander, 0);
            expanderStates.Register(thirdExpander, 1);
            BindGender();
        }

        private ActorModel Actor()
        {
            return (ActorModel)DataContext;
        }

        public FrameworkElement GetContentElement()
        {
            return this.contentElement;
        }

        public void SetContentElement(FrameworkElement a)
        {
            contentElement = a;
        }
        public bool IsFemaleActor
        {
            get
            {
                return (bool)GetValue(IsFemaleActorProperty);
            }
            set
            {
                SetValue(IsFemaleActorProperty, value);
            }
        }

        private void BindGender()
        {
            var binding = new Binding
            {
                Path = new PropertyPath("ActorProperties.Gender", new object[0]),
                Converter = new GenderToBoolConverter(),
                Mode = BindingMode.TwoWay
            };
            SetBinding(IsFemaleActorProperty, binding);
        }

        public IEnumerable<ClothingOption> ClothingOptions
        {
            get
            {
                return clothingOptions;
            }
        }

        private void OnClothingModelChanged(object a, SelectionChangedEventArgs c)
        {
            longSleeveSlider.IsEnabled = Actor().ActorProperties.ClothingModel != ClothingModel.TShirt;
            tShirtSlider.IsEnabled = Actor().ActorProperties.ClothingModel != ClothingModel.LongSleeveShirt;
            sceneViewer.IsEnabled = Actor().ActorProperties.ClothingModel == ClothingModel.TShirtOverLongSleeveShirt;
        }

        private void OnColorPicked(object a, SceneColorPicker.ColorPickedEventArgs c)
        {
            Actor().EnsureSceneReady();
            c.SetSource(this.GetContentElement());
            c.Scene = Actor().Scene;
        }

        private void OnHeightDownClick(object a, RoutedEventArgs c)
        {
            this.ChangeHeight(-0.01f);
        }
        private void ChangeHeight(float a)
        {
            var d = Math.Round(Actor().ActorProperties.Height + a, 2);
            var d2 = Math.Max(MinHeight, Math.Min(MaxHeight, d));
            Actor().ActorProperties.Height = (float)d2;
        }

        public void LoadActor(string a)
        {
            try
            {
                Actor().ActorProperties.Load(a);
            }
            catch (Exception ex)
            {
                var Exception = ex.UnwrapOne();
                var text = string.Format("Unable to load the '{0}' file, reason: {1}", a, Exception.Message);
                Dialogs.ShowError(Window.GetWindow(this), "Error", text);
            }
        }
        private void OnExpanderExpanded(object a, RoutedEventArgs c)
        {
            if (!this.isTogglingExpander && expanderStates != null)
            {
                var element = (Expander)a;
                isTogglingExpander = true;
                expanderStates.ToggleExpander(element);
                isTogglingExpander = false;
            }
        }



        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            var resourceLocator = new System.Uri("/ixmeDex;component/idle/3_idle_main_screen.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateMarkupDelegate(System.Type a, string c)
        {
            return System.Delegate.CreateDelegate(a, this, c);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((System.Windows.Controls.Button)target).Click += (object e, System.Windows.RoutedEventArgs h) =>
                    {
                        bool? dialogResult = null;
                        string fileName = null;
                        using (var dialog = FileImportDialog.Create<FileType>(FileDialogs.ActorTemplateFiles, "Пошаблон актора"))
                        {
                            dialogResult = dialog.ShowDialog(Window.GetWindow(this));
                            fileName = dialog.GetFileName();
                        }
                        if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                        {
                            LoadActor(fileName);
                        }
                        return;
                    };
                    return;
                case 2:
                    ((Button)target).Click += (by, co) =>
                    {
                        bool? dialogResult = null;
                        string fileName = null;
                        using (var dialog = FileExportDialog.Create<FileType>(FileDialogs.ActorTemplateFiles, "Шаблон продвинутого актора"))
                        {
                            dialog.SetFileName(FileDialogs.ActorTemplateFileType.SetExtension(Actor().GetDefaultFileName(null)));
                            dialogResult = dialog.ShowDialog(Window.GetWindow(this));
                            fileName = dialog.GetFileName();
                        }
                        if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                        {
                            Actor().ActorProperties.Save(fileName);
                        }
                    };
                    return;
                case 3:
                    ((RepeatButton)target).Click += new RoutedEventHandler(OnHeightDownClick);
                    return;
                case 4:
                    ((RepeatButton)target).Click += (dc, @do) =>
                    {
                        ChangeHeight(0.01f);
                    };
                    return;
                case 5:
                    actorEditor = (ActorEditor)target;
                    return;
                case 6:
                    contextMenu = (ContextMenu)target;
                    return;
                case 7:
                    firstExpander = (Expander)target;
                    return;
                case 8:
                    secondExpander = (Expander)target;
                    secondExpander.Expanded += new RoutedEventHandler(OnExpanderExpanded);
                    return;
                case 9:
                    thirdExpander = (Expander)target;
                    thirdExpander.Expanded += new RoutedEventHandler(OnExpanderExpanded);
                    thirdExpander.IsVisibleChanged += (ea, id) =>
                    {
                        if (this.thirdExpander.Visibility != System.Windows.Visibility.Visible)
                        {
                            this.thirdExpander.IsExpanded = false;
                        }
                    };
                    return;
                case 10:
                    ((System.Windows.Controls.ComboBox)target).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnClothingModelChanged);
                    return;
                case 11:
                    longSleeveSlider = (System.Windows.Controls.Slider)target;
                    return;
                case 12:
                    tShirtSlider = (System.Windows.Controls.Slider)target;
                    return;
                case 13:
                    ((SceneColorPicker)target).AddColorPicked(new EventHandler<SceneColorPicker.ColorPickedEventArgs>(OnColorPicked));
                    return;
                case 14:
                    sceneViewer = (SceneColorPicker)target;
                    sceneViewer.AddColorPicked(new EventHandler<SceneColorPicker.ColorPickedEventArgs>(OnColorPicked));
                    return;
                case 15:
                    ((SceneColorPicker)target).AddColorPicked(new EventHandler<SceneColorPicker.ColorPickedEventArgs>(OnColorPicked));
                    return;
                case 16:
                    ((SceneColorPicker)target).AddColorPicked(new EventHandler<SceneColorPicker.ColorPickedEventArgs>(OnColorPicked));
                    return;
                case 17:
                    ((SceneColorPicker)target).AddColorPicked(new EventHandler<SceneColorPicker.ColorPickedEventArgs>(OnColorPicked));
                    return;
                case 18:
                    ((SceneColorPicker)target).AddColorPicked(new EventHandler<SceneColorPicker.ColorPickedEventArgs>(OnColorPicked));
                    return;
                case 19:
                    ((SceneColorPicker)target).AddColorPicked(new EventHandler<SceneColorPicker.ColorPickedEventArgs>(OnColorPicked));
                    return;
                case 20:
                    ((SceneColorPicker)target).AddColorPicked(new EventHandler<SceneColorPicker.ColorPickedEventArgs>(OnColorPicked));
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }

        private sealed class GenderToBoolConverter : IValueConverter
        {
            public object Convert(object a, Type c, object e, System.Globalization.CultureInfo h)
            {
                Gender? gender = (Gender?)a;
                return gender.GetValueOrDefault() == Gender.Female && gender.HasValue;
            }

            public object ConvertBack(object a, Type c, object e, System.Globalization.CultureInfo h)
            {
                bool? boolean = (bool?)a;
                return boolean.GetValueOrDefault() && boolean.HasValue ? Gender.Female : Gender.Male;
            }
        }

        public sealed class ClothingOption
        {
            public static readonly ClothingOption LongSleeveShirt = new ClothingOption(ClothingModel.LongSleeveShirt, "Рубаха", "Рубаха");

            public static readonly ClothingOption TShirt = new ClothingOption(ClothingModel.TShirt, "Футболка", "Футболка");

            public static readonly ClothingOption TShirtOverLongSleeveShirt = new ClothingOption(ClothingModel.TShirtOverLongSleeveShirt, "Футболка поверх рубахи", "Футболка поверх рубахи");

            private readonly ClothingModel model;

            private readonly string name;

            private readonly string description;

            private ClothingOption(ClothingModel a, string c, string e)
            {
                model = a;
                this.name = c;
                this.description = e;
            }
            public ClothingModel Model
            {
                get
                {
                    return model;
                }
            }

            public string Name
            {
                get
                {
                    return this.name;
                }
            }

            public string Description
            {
                get
                {
                    return this.description;
                }
            }
        }
    }
}
