/*
 * Hosts the pose editing markup and turns user actions into pose updates, each followed by a poser
 * refresh on the scene of the MotionViewModel held in DataContext. Two routed commands, exposed
 * for the markup to bind, take a PoseTarget as their parameter and act only when it is targeted:
 * one synchronizes it, the other corrects it. Selection changes in a templated ComboBox and value
 * changes reported by a ViewLoadHook skip the pose step and only invalidate the poser. The
 * commands are created and bound after InitializeComponent returns.
 */
namespace App.Dialogs
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;

    public sealed class PoseSyncPanel : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// A RoutedCommand holds no logic of its own. Execution reaches the handlers only through
        /// the CommandBindings added to this panel, so the command has to be raised on this panel
        /// or an element inside it.
        /// </summary>
        RoutedCommand syncCommand;
        RoutedCommand correctCommand;
        bool _contentLoaded;

        public PoseSyncPanel()
        {
            InitializeComponent();

            syncCommand = new RoutedCommand();
            CommandBindings.Add(new CommandBinding(syncCommand,
                (object sender, ExecutedRoutedEventArgs args) =>
                {
                    // A parameter that is not a PoseTarget makes the cast throw. An untargeted one
                    // is ignored, and the scene is not refreshed.
                    var command = (PoseTarget)args.Parameter;
                    if (command.IsTargeted)
                    {
                        command.Synchronize();
                        ViewModel.Scene.InvalidatePoser();
                    }
                }));
            correctCommand = new RoutedCommand();
            CommandBindings.Add(new CommandBinding(correctCommand,
                CorrectPose));
        }

        MotionViewModel ViewModel
        {
            // Cast on every read, so DataContext must hold a MotionViewModel whenever a command or
            // event handler runs, or the cast or the Scene access fails.
            get { return (MotionViewModel)DataContext; }
        }

        public ICommand SyncWithPoseCommand
        {
            get { return syncCommand; }
        }

        /// <summary>
        /// Same pattern as the sync handler, but calls Correct instead of Synchronize.
        /// </summary>
        void CorrectPose(Object sender, ExecutedRoutedEventArgs args)
        {
            var command = (PoseTarget)args.Parameter;
            if (command.IsTargeted)
            {
                command.Correct();
                ViewModel.Scene.InvalidatePoser();
            }
        }

        public ICommand CorrectPoseCommand
        {
            get { return correctCommand; }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/QUAVELIA_2023;component/1.6.54.04.06.0/_2-Sc" +
                    "rewTakeModule/3-Pose/0-CharacterPoseEditor/View/CharacterPoseEditor.xaml", System.UriKind.Relative);

            #line 1 "..\..\Modules\2-ScrewTakeModule\3-Pose\0-CharacterPoseEditor\View\CharacterPoseEditor.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

            #line default
            #line hidden
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Every connection id only marks the content as loaded; no named element is kept in a
            // field.
            _contentLoaded = true;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            // Both ids refer to elements from a style or template, and both handlers only
            // invalidate the poser.
            switch (connectionId)
            {
                case 1:

                #line 13 "..\..\Modules\2-ScrewTakeModule\3-Pose\0-CharacterPoseEditor\View\CharacterPoseEditor.xaml"
                ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(delegate(object sender, SelectionChangedEventArgs args){
                    
                    #line default
                    #line hidden
                    
                    #line 13 "..\..\Modules\2-ScrewTakeModule\3-Pose\0-CharacterPoseEditor\View\CharacterPoseEditor.xaml"
                    ViewModel.Scene.InvalidatePoser();
                    
                    #line default
                    #line hidden
                    
                    #line 13 "..\..\Modules\2-ScrewTakeModule\3-Pose\0-CharacterPoseEditor\View\CharacterPoseEditor.xaml"
                    
                });
                
                #line default
                #line hidden
                break;
                case 2:

                #line 19 "..\..\Modules\2-ScrewTakeModule\3-Pose\0-CharacterPoseEditor\View\CharacterPoseEditor.xaml"
                ((ViewLoadHook)(target)).TargetPropertyValueChanged += new System.EventHandler(delegate(object sender, System.EventArgs e){
                    
                    #line default
                    #line hidden
                    
                    #line 19 "..\..\Modules\2-ScrewTakeModule\3-Pose\0-CharacterPoseEditor\View\CharacterPoseEditor.xaml"
                    ViewModel.Scene.InvalidatePoser();
                    
                    #line default
                    #line hidden
                    
                    #line 19 "..\..\Modules\2-ScrewTakeModule\3-Pose\0-CharacterPoseEditor\View\CharacterPoseEditor.xaml"
                    
                });
                
                #line default
                #line hidden
                break;
            }
        }
    }
}
