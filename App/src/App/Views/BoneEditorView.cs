namespace App.Views
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// Bone selection view with body and hand diagrams.
    /// </summary>
    public sealed class BoneEditorView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private readonly BoneListView[] _uxTreeList;

        private bool _isSelectedInitiated;

        private BoneListView uxTreeFemale;
        
        private BoneListView uxTreeMale;
        
        private BoneListView uxTreeKid;
        
        private bool _contentLoaded;

        public BoneEditorView()
        {
            InitializeComponent();
            var mirroredGeometry = new GeometryGroup();
            mirroredGeometry.Children.Add(uxTreeKid.FigureGeometry);
            mirroredGeometry.Transform = new ScaleTransform(-1.0, 1.0);
            mirroredGeometry.Freeze();
            uxTreeKid.FigureGeometry = mirroredGeometry;
            uxTreeFemale.Items = _visual3DList(_addBonesMale);
            uxTreeKid.Items = _visual3DList(_addBonesMirrored);
            uxTreeMale.Items = _visual3DList(list => _addBones(list, StringTable.Get(1111068945), 1));
            _uxTreeList = new[] { uxTreeFemale, uxTreeKid, uxTreeMale };
            IsVisibleChanged += OnVisibilityChanged;
        }

        public static readonly System.Windows.DependencyProperty SelectedBoneProperty = System.Windows.DependencyProperty.Register(
            "SelectedBone", 
            typeof(evveTix.CharacterAnimation.Bone3D), 
            typeof(BoneEditorView),
            new PropertyMetadata(SelectedBonePropertyChanged));

        private static IReadOnlyCollection<BoneNode> _visual3DList(Action<List<BoneNode>> addAction)
        {
            var visualList = new List<BoneNode>();
            addAction(visualList);
            foreach (var item in visualList)
            {
               item.InitializeItems(visualList);
            }

#pragma warning disable CA2000 // Dispose objects before losing scope
            return visualList;
#pragma warning restore CA2000 // Dispose objects before losing scope
        }
       private static void _addBonesMale(List<BoneNode> list)
        {
            BoneNode parent = null;
            var vectors = new Vector[]
            {
                   new Vector(   0.0,1100.0),
                   new Vector(-185.0, 890.0),
                   new Vector( 185.0, 890.0)
            };
            var hip = new BoneNode(BoneNameKeys.Hip, new Vector(   0.0,1010.0), parent, vectors);

            list.Add(hip);

            var lowerSpine = new BoneNode(BoneNameKeys.LowerSpine, new Vector(    0.0, 890.0), hip, new Vector[]
            {
                   new Vector(-185.0, 890.0),
                   new Vector(-170.0, 770.0),
                   new Vector( 170.0, 770.0),
                   new Vector( 185.0, 890.0)
            });
            list.Add(lowerSpine);

            var spine = new BoneNode(BoneNameKeys.Spine, new Vector(    0.0, 770.0), list.Last(), new Vector[]
            {
                   new Vector(-170.0, 770.0),
                   new Vector(-170.0, 650.0),
                   new Vector( 170.0, 650.0),
                   new Vector( 170.0, 770.0)
            });
            list.Add(spine);


            var chest = new BoneNode(BoneNameKeys.Chest, new Vector(    0.0, 650.0), list.Last(), new Vector[]
            {
                   new Vector(-170.0, 650.0),
                   new Vector(-180.0, 570.0),
                   new Vector( -80.0, 430.0),
                   new Vector(   0.0, 350.0),
                   new Vector(  80.0, 430.0),
                   new Vector( 180.0, 570.0),
                   new Vector( 170.0, 650.0)
            });
            list.Add(chest);

            var neck = new BoneNode(BoneNameKeys.Neck, new Vector(    0.0, 350.0), list.Last(), new Vector[]
            {
                   new Vector(   0.0, 350.0),
                   new Vector( -75.0, 310.0),
                   new Vector( -65.0, 205.0),
                   new Vector(  65.0, 205.0),
                   new Vector(  75.0, 310.0),
            });
            list.Add(neck);

            var head = new BoneNode(BoneNameKeys.Head, new Vector(    0.0, 200.0), list.Last(), new Vector[]
            {
                   new Vector(-65.0, 205.0),
                   new Vector(-100, 155.0),
                   new Vector(-75, 50.0),
                   new Vector(0, 0),
                   new Vector(75, 50.0),
                   new Vector(100, 155.0),
                   new Vector( 65.0, 205.0),
            });
            list.Add(head);

            list.Add(new BoneNode(StringTable.Get(1111068383), new Vector(0, 0), list.Last(), new Vector[]
            {
             }));

            list.Add(new BoneNode(BoneNameKeys.LeftCollar, new Vector(    -80.0, 430.0), chest, new Vector[]
              {
                     new Vector(-80.0, 430.0),
                     new Vector(-180.0, 570.0),
                     new Vector(-180.0, 350.0),
                     new Vector( -75.0, 310.0),
                     new Vector(   0.0, 350.0), 
             }));

            list.Add(new BoneNode(BoneNameKeys.LeftUpperArm, new Vector(    -190.0, 430.0),
                   list.Last(),
                   new Vector[]
                   {
                          new Vector(-180.0, 570.0),
                          new Vector(-275.0, 680.0),
                          new Vector(-355.0, 640.0),
                          new Vector(-295.0, 535.0),
                          new Vector(-270.0, 440.0),
                          new Vector( -180.0, 350.0),
                   }));

            list.Add(new BoneNode(BoneNameKeys.LeftForearm, new Vector(    -320.0, 660.0),
                  list.Last(), new Vector[]
                  {
                         new Vector(-275.0, 680.0),
                         new Vector(-315.0, 745.0),
                         new Vector(-420.0, 875.0),
                         new Vector(-460.0, 855.0),
                         new Vector(-430.0, 805.0),
                         new Vector(-385.0, 680.0),
                         new Vector(-355.0, 640.0),
                  }));

            list.Add(new BoneNode(BoneNameKeys.LeftHand, new Vector(    -440.0, 880.0),
                  list.Last(), new Vector[]
                  {
                         new Vector(-420.0, 875.0),
                         new Vector(-410.0, 920.0),
                         new Vector(-435.0, 1005.0),
                         new Vector(-470.0, 1040.0),
                         new Vector(-490.0, 1040.0),
                         new Vector(-500.0, 935.0),
                         new Vector(-460.0, 855.0),
                  }));


            list.Add(new BoneNode("TwigsWristLeft", new Vector(-460.0, 970.0),
                list.Last(), new Vector[] { }));



            list.Add(new BoneNode(BoneNameKeys.RightCollar, new Vector(  80.0, 430.0),
                  chest,
                  new Vector[]
                  {
                         new Vector(80.0, 430.0),
                         new Vector(180.0, 570.0),
                         new Vector(180.0, 350.0),
                         new Vector(75.0, 310.0),
                         new Vector(0.0, 350.0),
                  }));
            //右膀子上臂
            list.Add(new BoneNode(BoneNameKeys.RightUpperArm, new Vector(190.0, 430.0),
                  list.Last(), new Vector[]
                  {
                         new Vector(180.0, 570.0),
                         new Vector(275.0, 680.0),
                         new Vector(355.0, 640.0),
                         new Vector(295.0, 535.0),
                         new Vector(270.0, 440.0),
                         new Vector(180.0, 350.0),
                  }));

            //右手臂
            list.Add(new BoneNode(BoneNameKeys.RightForearm, new Vector(    320.0, 660.0),
                  list.Last(), new Vector[]
                  {
                         new Vector(275.0, 680.0),
                         new Vector(315.0, 745.0),
                         new Vector(420.0, 875.0),
                         new Vector(460.0, 855.0),
                         new Vector(430.0, 805.0),
                         new Vector(385.0, 680.0),
                         new Vector(355.0, 640.0),
                  }));

            list.Add(new BoneNode(BoneNameKeys.RightHand, new Vector(440.0, 880.0),
                list.Last(),
                new Vector[]
                {
                       new Vector(420.0, 875.0),
                       new Vector(410.0, 920.0),
                       new Vector(435.0, 1005.0),
                       new Vector(470.0, 1040.0),
                       new Vector(490.0, 1040.0),
                       new Vector(500.0, 935.0),
                       new Vector(460.0, 855.0),
                }));

            list.Add(new BoneNode("TwigsWristRight", new Vector(460.0, 970.0),
                list.Last(), new Vector[] { }));


            list.Add(new BoneNode(BoneNameKeys.LeftThigh, new Vector(-110.0, 970.0),
                hip,
                new Vector[]
                {
                       new Vector(-65.0, 1350.0),
                       new Vector(-185.0, 1350.0),
                       new Vector(-210.0, 1050.0),
                       new Vector(-185.0, 890.0),
                       new Vector(0.0, 1100.0),
                }));

            list.Add(new BoneNode(BoneNameKeys.LeftShin, new Vector(-130.0, 1350.0),
                list.Last(),
                new Vector[]
                {
                       new Vector(-65.0, 1350.0),
                       new Vector(-80.0, 1425.0),
                       new Vector(-80.0, 1520.0),
                       new Vector(-120.0, 1700.0),
                       new Vector(-120.0, 1790.0),
                       new Vector(-200, 1760.0),
                       new Vector(-195, 1720.0),
                       new Vector(-215, 1490.0),
                       new Vector(-185, 1350.0),
                }));

            list.Add(new BoneNode(BoneNameKeys.LeftFoot, new Vector(-160, 1780),
                list.Last(),
                new Vector[]
                {
                       new Vector(-120.0, 1790.0),
                       new Vector(-160.0, 1870.0),
                       new Vector(-230.0, 1840.0),
                       new Vector(-200.0, 1760.0),
                }));

            list.Add(new BoneNode(BoneNameKeys.LeftToe, new Vector(-195.0, 1860.0),
                list.Last(),
                new Vector[]
                {
                       new Vector(-160.0, 1870.0),
                       new Vector(-180.0, 1925.0),
                       new Vector(-275.0, 1920.0),
                       new Vector(-230.0, 1840.0),
                    }));

            list.Add(new BoneNode(StringTable.Get(1111068299), new Vector(-235.0, 1930.0),
                list.Last(), new Vector[] { }));

            //右腿
            list.Add(new BoneNode(BoneNameKeys.RightThigh, new Vector(110.0, 970.0),
                hip,
                new Vector[]
                {
                       new Vector( 65, 1350),
                       new Vector(185, 1350),
                       new Vector(210, 1050),
                       new Vector(185, 890),
                       new Vector( 0, 1100),
                }));

            list.Add(new BoneNode(BoneNameKeys.RightShin, new Vector(130.0, 1350.0),
                list.Last(),
                new Vector[]
                {
                       new Vector(65.0, 1350.0),
                       new Vector(80.0, 1425.0),
                       new Vector(80.0, 1520.0),
                       new Vector(120.0, 1700.0),
                       new Vector(120.0, 1790.0),
                       new Vector(200, 1760.0),
                       new Vector(195, 1720.0),
                       new Vector(215, 1490.0),
                       new Vector(185, 1350.0),
                }));
            list.Add(new BoneNode(BoneNameKeys.RightFoot, new Vector(160, 1780),
                list.Last(),
                new Vector[]
                {
                       new Vector(120.0, 1790.0),
                       new Vector(160.0, 1870.0),
                       new Vector(230.0, 1840.0),
                       new Vector(200.0, 1760.0),
                }));

            list.Add(new BoneNode(BoneNameKeys.RightToe, new Vector(195.0, 1860.0),
                list.Last(),
                new Vector[]
                {
                       new Vector(160.0, 1870.0),
                       new Vector(180.0, 1925.0),
                       new Vector(275.0, 1920.0),
                       new Vector(230.0, 1840.0),
                }));

            list.Add(new BoneNode(StringTable.Get(1111068313), new Vector(235.0, 1930.0),
                list.Last(), new Vector[] { }));
        }

        private static void _addBones(List<BoneNode> list, string prefix, int multiplier)
        {
            string root = prefix + "Root";
            Vector rootBase = new Vector(350 * multiplier, 930);
            BoneNode mParent = null;
            var rootVectors= new[]
            {
                new Vector( 120 * multiplier, 570 ),
                new Vector( 190 * multiplier, 530 ),
                new Vector( 230 * multiplier, 500 ),
                new Vector( 270 * multiplier, 475 ),
                new Vector( 315 * multiplier, 455 ),
                new Vector( 365 * multiplier, 435 ),
                new Vector( 415 * multiplier, 440 ),
                new Vector( 470 * multiplier, 450 ),
                new Vector( 545 * multiplier, 470 ),
                new Vector( 460 * multiplier, 870 ),
                new Vector( 530 * multiplier, 920 ),
                new Vector( 500 * multiplier, 1025 ),
                new Vector( 165 * multiplier, 1025 ),
                new Vector( 165 * multiplier, 945 ),

                new Vector( 190 * multiplier, 880 ),
                new Vector( 190 * multiplier, 850 ),
                new Vector( 150 * multiplier, 765 ),
                new Vector( 140 * multiplier, 705 ),
            };
            var hip = new BoneNode(root, rootBase, mParent, rootVectors);
            list.Add(hip);

            string leftmain = prefix + "MainLeft";
            Vector mainleftBase = new Vector(460 * multiplier, 870);
            var mainleftVectors = new[]
            {
               new Vector(460 * multiplier, 870),
               new Vector(545 * multiplier, 470),
               new Vector(580 * multiplier, 530),
               new Vector(640 * multiplier, 565),
               new Vector(670 * multiplier, 640),
               new Vector(720 * multiplier, 690),
               new Vector(615 * multiplier, 815),
               new Vector(560 * multiplier, 865),
               new Vector(530 * multiplier, 920),
            };
            var mainleft = new BoneNode(leftmain, mainleftBase, list.Last(), mainleftVectors);
            list.Add(mainleft);

            string leftfemale = prefix + "FemaleleftLeft";
            Vector leftcollarBase = new Vector(670 * multiplier, 640);
            var leftCollarVectors = new[]
            {
               new Vector(780 * multiplier,495),
               new Vector(835 * multiplier,600),
               new Vector(780 * multiplier,635),
               new Vector(720 * multiplier,690),
               new Vector(670 * multiplier,640),
               new Vector(640 * multiplier,565),
               new Vector(685 * multiplier,560),
            };
            var leftCollar = new BoneNode(leftfemale, leftcollarBase, list.Last(), leftCollarVectors);
            list.Add(leftCollar);

            list.Add(new BoneNode(prefix + "SpinalLeft", new Vector(810 * multiplier, 540), list.Last(),
                new Vector[]
                {
                    new Vector( 850 * multiplier, 455 ),
                    new Vector( 920 * multiplier, 455 ),
                    new Vector( 945 * multiplier, 475 ),
                    new Vector( 940 * multiplier, 500 ),
                    new Vector( 865 * multiplier, 570 ),
                    new Vector( 835 * multiplier, 600 ),
                    new Vector( 780 * multiplier, 495 ),
                }));

            list.Add(new BoneNode(prefix + "Wrist2Left", new Vector( 935* multiplier, 475 ), list.Last(), new Vector[] { }));

            string chest = prefix + "Chest";
            Vector chestBase = new Vector(470 * multiplier, 450);
            var chestVectors = new[]
            {
                        new Vector( 475 * multiplier, 260 ),
                        new Vector( 575 * multiplier, 310 ),
                        new Vector( 540 * multiplier, 405 ),
                        new Vector( 545 * multiplier, 470 ),
                        new Vector( 470 * multiplier, 450 ),
                        new Vector( 415 * multiplier, 440 ),
                        new Vector( 430 * multiplier, 340 ),
                        new Vector( 450 * multiplier, 335 ),
             };
            var chestFemale = new BoneNode(chest, chestBase, hip, chestVectors);
            list.Add(chestFemale);

            list.Add(new BoneNode(prefix + "Neck", new Vector( 530 * multiplier, 285 ), list.Last(),
                new Vector[]
                {

                    new Vector(520 * multiplier,145),
                    new Vector(605 * multiplier,180),
                    new Vector(590 * multiplier,225),
                    new Vector(575 * multiplier,310),
                    new Vector(475 * multiplier,260),
                }));

            list.Add(new BoneNode(prefix + "Head", new Vector(565 * multiplier, 165), list.Last(), new Vector[]
            {
                new Vector(555 * multiplier,55),
                new Vector(595 * multiplier,50),
                new Vector(615 * multiplier,70),
                new Vector(620 * multiplier,120),
                new Vector(605 * multiplier,180),
                new Vector(520 * multiplier,145),
            }));

            list.Add(new BoneNode(prefix + "Forehead", new Vector(590 * multiplier, 50 ), list.Last(), new Vector[] { }));

            list.Add(new BoneNode(prefix + "LeftCollar", new Vector(365 * multiplier, 435), hip, new Vector[]
            {
                new Vector(415 * multiplier, 265 ),
                new Vector(415 * multiplier, 335 ),
                new Vector(430 * multiplier, 340 ),
                new Vector(415 * multiplier, 440 ),
                new Vector(365 * multiplier, 435 ),
                new Vector(315 * multiplier, 455 ),
                new Vector(305 * multiplier, 350 ),
                new Vector(315 * multiplier, 260 ),
            }));
            list.Add(new BoneNode(prefix + "Left", new Vector( 370 * multiplier, 265), list.Last(),
                new Vector[]
                {
                        new Vector(325 * multiplier,120),
                        new Vector(415 * multiplier,120),
                        new Vector(415 * multiplier,265),
                        new Vector(315 * multiplier,260),
                        new Vector(315 * multiplier,215),
                        new Vector(325 * multiplier,165),
                }));
            list.Add(new BoneNode(prefix + "LeftHand", new Vector( 375 * multiplier, 120 ), list.Last(), new Vector[]
            {
                new Vector(335 * multiplier,15),
                new Vector(375 * multiplier,-5),
                new Vector(410 * multiplier,25),
                new Vector(415 * multiplier,120),
                new Vector(325 * multiplier,120),
            }));
            list.Add(new BoneNode(prefix + StringTable.Get(1111069133), new Vector( 375 * multiplier, 0 ), list.Last(), new Vector[] { }));

            list.Add(new BoneNode(prefix + "LeftRearm", new Vector( 270 * multiplier, 475), hip, new Vector[]
            {
                new Vector(195 * multiplier,325),
                new Vector(285 * multiplier,300),
                new Vector(305 * multiplier,350),
                new Vector(315 * multiplier,455),
                new Vector(270 * multiplier,475),
                new Vector(230 * multiplier,500),
                new Vector(205 * multiplier,430),
            }));

            list.Add(new BoneNode(prefix + "LeftUpperarm", new Vector( 240 * multiplier, 315 ), list.Last(), new Vector[]
            {
                new Vector(180 * multiplier,195),
                new Vector(250 * multiplier,180),
                new Vector(285 * multiplier,300),
                new Vector(195 * multiplier,325),
             }));
            list.Add(new BoneNode(prefix + "LeftWrist", new Vector( 215 * multiplier, 190), list.Last(), new Vector[]
            {
                new Vector(165 * multiplier,95),
                new Vector(195 * multiplier,65),
                new Vector(235 * multiplier,85),
                new Vector(250 * multiplier,180),
                new Vector(180 * multiplier,195),
            }));
            list.Add(new BoneNode(prefix + "LeftHand2", new Vector( 195 * multiplier, 70 ), list.Last(), new Vector[] { }));

            list.Add(new BoneNode(prefix + "RightFork", new Vector( 190 *multiplier, 530), hip, new Vector[]
            {
                new Vector(155 * multiplier, 400),
                new Vector(205 * multiplier, 430),
                new Vector(230 * multiplier, 500),
                new Vector(190 * multiplier, 530),
                new Vector(120 * multiplier, 570),
                new Vector(115 * multiplier, 525),
                new Vector(80 * multiplier, 455),
            }));
            list.Add(new BoneNode(prefix + "RightCollar", new Vector( 120 * multiplier, 430 ), list.Last(), new Vector[]
            {
                new Vector(20 * multiplier, 350),
                new Vector(90 * multiplier, 310),
                new Vector(125 * multiplier, 370),
                new Vector(155 * multiplier, 400),
                new Vector(80 * multiplier, 455),
                new Vector(50 * multiplier, 405),
            }));
            list.Add(new BoneNode(prefix + "Right", new Vector(60 * multiplier, 330), list.Last(), new Vector[]
            {
                new Vector(-5 * multiplier, 270),
                new Vector(15 * multiplier, 235),
                new Vector(55 * multiplier, 245),
                new Vector(90 * multiplier, 310),
                new Vector(20 * multiplier, 350),
            }));
            list.Add(new BoneNode(prefix + "RightHand", new Vector(15 * multiplier, 240 ), list.Last(), new Vector[] { }));
        }

        private static void _addBonesMirrored(List<BoneNode> list)
        {
            _addBones(list, StringTable.Get(1111043456), -1);
        }

        private static bool _testAllVisual(BoneListView t)
        {
            return t.IsVisible;
        }
        private SceneModel _mainScene()
        {
            return ((EditorSession)(this.DataContext)).Scene;
        }

        /// <summary>
        /// Selected bone
        /// </summary>
        public evveTix.CharacterAnimation.Bone3D SelectedBone
        {
            get
            {
                return (evveTix.CharacterAnimation.Bone3D)GetValue(SelectedBoneProperty);
            }
            set
            {
                SetValue(SelectedBoneProperty, value);
            }
        }
        private static void SelectedBonePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs arg)
        {
            var bonePos =
                (BoneEditorView)obj;
            bonePos.SelectedBonePropertyChanged();
        }

        private void SelectedBonePropertyChanged()
        {
            _isSelectedInitiated = true;
            try
            {
                _selectBone(uxTreeFemale);
                _selectBone(uxTreeKid);
                _selectBone(uxTreeMale);
                _updateActiveBoneNode();
            }
            finally
            {
                _isSelectedInitiated = false;
            }
        }

        private void _selectBone(BoneListView treeView)
        {
            var expectVisual = SelectedBone == null ?
                null :
                treeView.Items.SingleOrDefault(item => item.BoneName == SelectedBone.Name);
            treeView.SelectedItem = expectVisual;
        }

        private void _updateActiveBoneNode()
        {
            var treeViews = _uxTreeList;
            var usedTreeView = treeViews.FirstOrDefault(_testAllVisual);
            if (usedTreeView == null || usedTreeView.SelectedItem == null)
            {
                usedTreeView = uxTreeFemale.SelectedItem != null ? uxTreeFemale :
                    uxTreeKid.SelectedItem != null ? uxTreeKid :
                    uxTreeMale.SelectedItem != null ? uxTreeMale : null;

                if (usedTreeView != null)
                {
                    var item = zensaNix.ControlHelper.FindLogicalAncestor<TabItem>(usedTreeView);
                    item.IsSelected = true;
                }
            }
        }

        void uxTreeFemale_SelectedItemChanged(object sender, EventArgs e)
        {
            var treeView = (BoneListView)sender;
            if (!treeView.IsVisible)
                return;
            if (!_isSelectedInitiated)
            {
                if (treeView.SelectedItem == null)
                {
                    _mainScene().SelectedBone = null;
                    return;
                }

                if (_mainScene().Character3D != null)
                    _mainScene().SelectedBone = treeView.SelectedItem.QueryBone(_mainScene().Character3D);
            }
        }

        void uxTreeSelectedItemChanged(object sender, EventArgs e)
        {
            var treeView = (BoneListView)sender;
            if (!treeView.IsVisible)
                return;
            if (_mainScene().Character3D != null)
            {
                var newBone = treeView.GetHighlightedItem() == null ?
                    null : treeView.GetHighlightedItem().QueryBone(_mainScene().Character3D);
                _mainScene().ChangeSelectedBone(newBone, false);
            }
        }
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                return;
            Dispatcher.BeginInvoke((Action)_updateActiveBoneNode);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ixmeDex;component/core3d/scene/widgets/characteranimation/boneposition.xaml" +
                    "", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
            this.uxTreeFemale = ((BoneListView)(target));
            return;
            case 2:
            this.uxTreeMale = ((BoneListView)(target));
            return;
            case 3:
            this.uxTreeKid = ((BoneListView)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
