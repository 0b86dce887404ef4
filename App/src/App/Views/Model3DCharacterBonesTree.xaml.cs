/*
 * Presents a character's bones as three clickable diagrams, one for the body and two built from a
 * shared hand layout, and keeps their selection in step with a SelectedBone dependency property
 * and with the scene reached through DataContext. The constructor builds each diagram's node list
 * once, with fixed 2D coordinates, and then gives every node the full list. When SelectedBone
 * changes, all three diagrams are re-selected by bone name while a flag holds back the handler
 * that writes to the scene. A user's selection in the visible diagram goes the other way and is
 * resolved to a bone of the scene's character. If the visible diagram lacks the selection, the tab
 * of a diagram that has it is brought forward.
 */
using evveTix.CharacterAnimation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using evveTix.ModelData;

namespace App.Views
{
    /// <summary>
    /// Interaktionslogik für Model3DCharacterBonesTree.xaml
    /// </summary>
    public sealed partial class Model3DCharacterBonesTree : UserControl
    {
        /// <summary>
        /// Holds the three diagrams in a fixed order (CustumBody, Face, Fingers). RefreshSelection
        /// takes the first matching entry, so this order decides which tab wins when several
        /// qualify.
        /// </summary>
        readonly BoneSelector[] Trees;
        /// <summary>
        /// True only while SelectedBonePropertyChanged is pushing the property value into the
        /// diagrams. TabItems_SelectionChanged checks it so that selection changes made during that
        /// push are not written back to Doc.
        /// </summary>
        bool SelectionUpdateNeeded;

        public Model3DCharacterBonesTree()
        {
            InitializeComponent();
            // The existing Face outline is wrapped in a group with an x scale of -1, which mirrors
            // it left to right. The group is frozen so it can no longer change, and then it
            // replaces the original.
            var tmp = new GeometryGroup();
            tmp.Children.Add(Face.Outline);
            tmp.Transform = new ScaleTransform(-1.0, 1.0);
            tmp.Freeze();
            Face.Outline = tmp;
            // Each diagram gets its own freshly built node list. Face and Fingers share the hand
            // layout but pass L as -1 and 1, which negates every x coordinate so the two come out
            // as mirror images. Each also prefixes its names with a different resource string.
            CustumBody.Items = GetGenderLogo(c => CreateCustumSkeleton(c));
            Face.Items = GetGenderLogo(list => CreateFingersSkeleton(list, ResourceStrings4.GetString(-194556788), -1));
            Fingers.Items = GetGenderLogo(list => CreateFingersSkeleton(list, ResourceStrings4.GetString(-194534562), 1));
            Trees = new[] { CustumBody, Face, Fingers };
            // RefreshSelection reads each diagram's IsVisible, so when the control becomes visible
            // the call is queued on the dispatcher to run after this event has been handled, not
            // inside it.
            IsVisibleChanged += (sender, e) =>
            {
                if (IsVisible)
                    Dispatcher.BeginInvoke(new Action(RefreshSelection));
            };
        }

        /// <summary>
        /// Runs creator to fill a new list, then hands every node the complete list. This second
        /// pass happens only after creator returns, so each node is given all nodes, including
        /// those added after it.
        /// </summary>
        static IReadOnlyCollection<BoneNode> GetGenderLogo(Action<List<BoneNode>> creator)
        {
            var list = new List<BoneNode>();
            creator(list);
            foreach (var item in list)
                item.SetChildItems(list);
            return list;
        }

        /// <summary>
        /// Builds the body diagram as 27 nodes rooted at the pelvis: a chain up the spine through
        /// neck and head, two arms branching from the sternum and two legs branching from the
        /// pelvis, with each chain ending in a node that has no trailing points. Y grows downward,
        /// from 0 at the top of the head to 1930 at the toe tips, and x is 0 on the centre line.
        /// </summary>
        static void CreateCustumSkeleton(List<BoneNode> list)
        {
            // The pelvis has a null parent and is the only root. Later nodes pass list.Last() as
            // parent, so the order of these Add calls is what links each chain, and moving one
            // would reparent the nodes after it.
            var pelvis = new BoneNode(BoneNames.Pelvis, new Vector(0, 1010), null,
                new Vector(0, 1100), new Vector(-185, 890), new Vector(185, 890)
                );
            list.Add(pelvis);
            var spinelow = new BoneNode(BoneNames.SpineLow, new Vector(0, 890), pelvis,
                new Vector(-185, 890), new Vector(-170, 770), new Vector(170, 770), new Vector(185, 890)
                );
            list.Add(spinelow);
            var spine = new BoneNode(BoneNames.Spine, new Vector(0, 770), list.Last(),
                new Vector(-170, 770), new Vector(-170, 650), new Vector(170, 650), new Vector(170, 770)
                );
            list.Add(spine);
            var sternum = new BoneNode(BoneNames.Sternum, new Vector(0, 650), list.Last(),
                new Vector(-170, 650), new Vector(-180, 570), new Vector(-80, 430), new Vector(0, 350),
                new Vector(80, 430), new Vector(180, 570), new Vector(170, 650)
                );
            list.Add(sternum);
            list.Add(new BoneNode(BoneNames.Neck, new Vector(0, 350), sternum,
                new Vector(0, 350), new Vector(-75, 310), new Vector(-65, 205), new Vector(65, 205), new Vector(75, 310)
                ));
            list.Add(new BoneNode(BoneNames.Head, new Vector(0, 200), list.Last(),
                new Vector(-65, 205), new Vector(-100, 155), new Vector(-75, 50), new Vector(0, 0), new Vector(75, 50),
                new Vector(100, 155), new Vector(65, 205)
                ));
            // A node with only a name, a point and a parent ends the head chain. Its point (0,0)
            // matches the topmost point of the Head shape.
            list.Add(new BoneNode(ResourceStrings4.GetString(-194534570), new Vector(0, 0), list.Last()));

            // The clavicles take sternum explicitly because list.Last() at this point is the
            // head's end node.
            list.Add(new BoneNode(BoneNames.ClavicleLeft, new Vector(-80, 430), sternum,
                new Vector(-80, 430), new Vector(-180, 570), new Vector(-180, 350), new Vector(-75, 310), new Vector(0, 350)
                ));
            list.Add(new BoneNode(BoneNames.ShoulderLeft, new Vector(-190, 430), list.Last(),
                new Vector(-180, 570), new Vector(-275, 680), new Vector(-355, 640), new Vector(-295, 535),
                new Vector(-270, 440), new Vector(-180, 350)
                ));
            list.Add(new BoneNode(BoneNames.ForearmLeft, new Vector(-320, 660), list.Last(),
                new Vector(-275, 680), new Vector(-315, 745), new Vector(-420, 875), new Vector(-460, 855),
                new Vector(-430, 805), new Vector(-385, 680), new Vector(-355, 640)
                ));
            list.Add(new BoneNode(BoneNames.WristLeft, new Vector(-440, 880), list.Last(),
                new Vector(-420, 875), new Vector(-410, 920), new Vector(-435, 1005), new Vector(-470, 1040),
                new Vector(-490, 1040), new Vector(-500, 935), new Vector(-460, 855)
                ));
            list.Add(new BoneNode(ResourceStrings4.GetString(-194534556), new Vector(-460, 970), list.Last()));

            // The right arm repeats the left arm's values with every x negated. For example,
            // ShoulderLeft at (-190,430) becomes ShoulderRight at (190,430).
            list.Add(new BoneNode(BoneNames.ClavicleRight, new Vector(80, 430), sternum,
                new Vector(80, 430), new Vector(180, 570), new Vector(180, 350), new Vector(75, 310), new Vector(0, 350)
                ));
            list.Add(new BoneNode(BoneNames.ShoulderRight, new Vector(190, 430), list.Last(),
                new Vector(180, 570), new Vector(275, 680), new Vector(355, 640), new Vector(295, 535),
                new Vector(270, 440), new Vector(180, 350)
                ));
            list.Add(new BoneNode(BoneNames.ForearmRight, new Vector(320, 660), list.Last(),
                new Vector(275, 680), new Vector(315, 745), new Vector(420, 875), new Vector(460, 855),
                new Vector(430, 805), new Vector(385, 680), new Vector(355, 640)
                ));
            list.Add(new BoneNode(BoneNames.WristRight, new Vector(440, 880), list.Last(),
                new Vector(420, 875), new Vector(410, 920), new Vector(435, 1005), new Vector(470, 1040),
                new Vector(490, 1040), new Vector(500, 935), new Vector(460, 855)
                ));
            list.Add(new BoneNode(ResourceStrings4.GetString(-194534541), new Vector(460, 970), list.Last()));

            // Both legs hang from pelvis. The first leg node shares the points (-185,890) and
            // (0,1100) with the pelvis shape, so neighbouring shapes meet at common corners.
            list.Add(new BoneNode(BoneNames.TightsLeft, new Vector(-110, 970), pelvis,
                new Vector(-65, 1350), new Vector(-185, 1350), new Vector(-210, 1050), new Vector(-185, 890),
                new Vector(0, 1100)
                ));
            list.Add(new BoneNode(BoneNames.ShinLeft, new Vector(-130, 1350), list.Last(),
                new Vector(-65, 1350), new Vector(-80, 1425), new Vector(-80, 1520), new Vector(-120, 1700),
                new Vector(-120, 1790), new Vector(-200, 1760), new Vector(-195, 1720), new Vector(-215, 1490),
                new Vector(-185, 1350)
                ));
            list.Add(new BoneNode(BoneNames.FootLeft, new Vector(-160, 1780), list.Last(),
                new Vector(-120, 1790), new Vector(-160, 1870), new Vector(-230, 1840), new Vector(-200, 1760)
                ));
            list.Add(new BoneNode(BoneNames.ToesLeft, new Vector(-195, 1860), list.Last(),
                new Vector(-160, 1870), new Vector(-180, 1925), new Vector(-275, 1920), new Vector(-230, 1840)
                ));
            // Each leg ends in a node with no trailing points, placed just below the toes shape.
            // For example, (-235,1930) lies under ToesLeft's lowest points near y 1925.
            list.Add(new BoneNode(ResourceStrings4.GetString(-194534526), new Vector(-235, 1930), list.Last()));

            list.Add(new BoneNode(BoneNames.TightsRight, new Vector(110, 970), pelvis,
                new Vector(65, 1350), new Vector(185, 1350), new Vector(210, 1050), new Vector(185, 890),
                new Vector(0, 1100)
                ));
            list.Add(new BoneNode(BoneNames.ShinRight, new Vector(130, 1350), list.Last(),
                new Vector(65, 1350), new Vector(80, 1425), new Vector(80, 1520), new Vector(120, 1700),
                new Vector(120, 1790), new Vector(200, 1760), new Vector(195, 1720), new Vector(215, 1490),
                new Vector(185, 1350)
                ));
            list.Add(new BoneNode(BoneNames.FootRight, new Vector(160, 1780), list.Last(),
                new Vector(120, 1790), new Vector(160, 1870), new Vector(230, 1840), new Vector(200, 1760)
                ));
            list.Add(new BoneNode(BoneNames.ToesRight, new Vector(195, 1860), list.Last(),
                new Vector(160, 1870), new Vector(180, 1925), new Vector(275, 1920), new Vector(230, 1840)
                ));
            list.Add(new BoneNode(ResourceStrings4.GetString(-194534512), new Vector(235, 1930), list.Last()));
        }

        /// <summary>
        /// Builds the 21-node hand layout. A hand root has a null parent, and its wrist child
        /// carries a chain of two nodes plus an end node; four further chains of three nodes plus
        /// an end node hang directly from the hand. Each name is side followed by a resource
        /// string, and every x coordinate is multiplied by L, so L = -1 turns (350,930) into
        /// (-350,930).
        /// </summary>
        static void CreateFingersSkeleton(List<BoneNode> list, string side, int L)
        {
            var hand = new BoneNode(side + ResourceStrings4.GetString(-194554580), new Vector(L * 350, 930), null,
                new Vector(L * 120, 570), new Vector(L * 190, 530), new Vector(L * 230, 500), new Vector(L * 270, 475),
                new Vector(L * 315, 455), new Vector(L * 365, 435), new Vector(L * 415, 440), new Vector(L * 470, 450), new Vector(L * 545, 470),
                new Vector(L * 460, 870), new Vector(L * 530, 920), new Vector(L * 500, 1025),
                new Vector(L * 165, 1025), new Vector(L * 165, 945), new Vector(L * 190, 880), new Vector(L * 190, 850),
                new Vector(L * 150, 765), new Vector(L * 140, 705)
                );
            list.Add(hand);
            // The wrist's first point equals its position, and its trailing points reuse hand
            // corners such as (545,470) and (530,920), so the two shapes join along a shared edge.
            var wrist = new BoneNode(side + ResourceStrings4.GetString(-194534482), new Vector(L * 460, 870), hand,
                new Vector(L * 460, 870), new Vector(L * 545, 470), new Vector(L * 580, 530), new Vector(L * 640, 565),
                new Vector(L * 670, 640), new Vector(L * 720, 690), new Vector(L * 615, 815), new Vector(L * 560, 865), new Vector(L * 530, 920)
                );
            list.Add(wrist);
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534468), new Vector(L * 670, 640), list.Last(),
                new Vector(L * 780, 495), new Vector(L * 835, 600), new Vector(L * 780, 635), new Vector(L * 720, 690),
                new Vector(L * 670, 640), new Vector(L * 640, 565), new Vector(L * 685, 560)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534453), new Vector(L * 810, 540), list.Last(),
                new Vector(L * 850, 455), new Vector(L * 920, 455), new Vector(L * 945, 475), new Vector(L * 940, 500),
                new Vector(L * 865, 570), new Vector(L * 835, 600), new Vector(L * 780, 495)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534438), new Vector(L * 935, 475), list.Last()));
            var indexDesc = new Vector[] { new Vector(L * 475, 260), new Vector(L * 575, 310), new Vector(L * 540, 405),
                new Vector(L * 545, 470), new Vector(L * 470, 450), new Vector(L * 415, 440), new Vector(L * 430, 340), new Vector(L * 450, 335) };
            // From here each chain starts with hand passed explicitly, since list.Last() would be
            // the previous chain's end node. indexDesc only holds this node's trailing points in a
            // local.
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534421), new Vector(L * 470, 450), hand, indexDesc));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534407), new Vector(L * 530, 285), list.Last(),
                new Vector(L * 520, 145), new Vector(L * 605, 180), new Vector(L * 590, 225), new Vector(L * 575, 310), new Vector(L * 475, 260)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534904), new Vector(L * 565, 165), list.Last(),
                new Vector(L * 555, 55), new Vector(L * 595, 50), new Vector(L * 615, 70), new Vector(L * 620, 120), new Vector(L * 605, 180), new Vector(L * 520, 145)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534905), new Vector(L * 590, 50), list.Last()));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534872), new Vector(L * 365, 435), hand,
                new Vector(L * 415, 265), new Vector(L * 415, 335), new Vector(L * 430, 340), new Vector(L * 415, 440), new Vector(L * 365, 435),
                new Vector(L * 315, 455), new Vector(L * 305, 350), new Vector(L * 315, 260)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534874), new Vector(L * 370, 265), list.Last(),
                new Vector(L * 325, 120), new Vector(L * 415, 120), new Vector(L * 415, 265), new Vector(L * 315, 260), new Vector(L * 315, 215),
                new Vector(L * 325, 165)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534859), new Vector(L * 375, 120), list.Last(),
                new Vector(L * 335, 15), new Vector(L * 375, -5), new Vector(L * 410, 25), new Vector(L * 415, 120), new Vector(L * 325, 120)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534844), new Vector(L * 375, 0), list.Last()));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534827), new Vector(L * 270, 475), hand,
                new Vector(L * 195, 325), new Vector(L * 285, 300), new Vector(L * 305, 350), new Vector(L * 315, 455), new Vector(L * 270, 475),
                new Vector(L * 230, 500), new Vector(L * 205, 430)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534813), new Vector(L * 240, 315), list.Last(),
                new Vector(L * 180, 195), new Vector(L * 250, 180), new Vector(L * 285, 300), new Vector(L * 195, 325)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534798), new Vector(L * 215, 190), list.Last(),
                new Vector(L * 165, 95), new Vector(L * 195, 65), new Vector(L * 235, 85), new Vector(L * 250, 180), new Vector(L * 180, 195)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534783), new Vector(L * 195, 70), list.Last()));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534766), new Vector(L * 190, 530), hand,
                new Vector(L * 155, 400), new Vector(L * 205, 430), new Vector(L * 230, 500), new Vector(L * 190, 530), new Vector(L * 120, 570),
                new Vector(L * 115, 525), new Vector(L * 80, 455)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534752), new Vector(L * 120, 430), list.Last(),
                new Vector(L * 20, 350), new Vector(L * 90, 310), new Vector(L * 125, 370), new Vector(L * 155, 400), new Vector(L * 80, 455),
                new Vector(L * 50, 405)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534721), new Vector(L * 60, 330), list.Last(),
                new Vector(L * -5, 270), new Vector(L * 15, 235), new Vector(L * 55, 245), new Vector(L * 90, 310), new Vector(L * 20, 350)
                ));
            list.Add(new BoneNode(side + ResourceStrings4.GetString(-194534706), new Vector(L * 15, 240), list.Last()));
        }

        /// <summary>
        /// This throws if DataContext is not a MotionCaptureSession, so the handlers below rely on the
        /// binding being set before the user can click.
        /// </summary>
        CharacterViewport Doc { get { return ((MotionCaptureSession)DataContext).Scene; } }

        /// <summary>
        /// The bone the diagrams show as selected. Setting it, from code or a binding, runs
        /// SelectedBonePropertyChanged.
        /// </summary>
        public Bone3D SelectedBone
        {
            get { return (Bone3D)GetValue(SelectedBoneProperty); }
            set { SetValue(SelectedBoneProperty, value); }
        }

        /// <summary>
        /// Registered under a resource-string name and owned by this control, with a default of
        /// null. Every change goes through the static callback, which forwards to the instance
        /// method.
        /// </summary>
        public static readonly DependencyProperty SelectedBoneProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194567383),
            typeof(Bone3D), typeof(Model3DCharacterBonesTree), new PropertyMetadata(new PropertyChangedCallback(SelectedBonePropertyChanged)));

        static void SelectedBonePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Model3DCharacterBonesTree)d).SelectedBonePropertyChanged();
        }

        /// <summary>
        /// Sets the flag, re-selects the node matching the new bone in all three diagrams, then
        /// lets RefreshSelection switch tabs if needed. The finally block clears the flag even if a
        /// lookup throws, so later user clicks are not ignored.
        /// </summary>
        void SelectedBonePropertyChanged()
        {
            SelectionUpdateNeeded = true;
            try
            {
                RefreshSelection(CustumBody);
                RefreshSelection(Face);
                RefreshSelection(Fingers);
                RefreshSelection();
            }
            finally
            {
                SelectionUpdateNeeded = false;
            }
        }

        /// <summary>
        /// A null SelectedBone clears the diagram. Otherwise the node whose BoneName equals the
        /// bone's Name is selected, or null if none matches. SingleOrDefault throws if two nodes in
        /// one diagram share that name.
        /// </summary>
        void RefreshSelection(BoneSelector c)
        {
            if (SelectedBone == null)
                c.SelectedItem = null;
            else
                c.SelectedItem = c.Items.SingleOrDefault(b => b.BoneName == SelectedBone.Name);
        }

        /// <summary>
        /// Example: the selected bone exists only in Fingers while Face is the visible tab. Face's
        /// SelectedItem is null, so the search moves on to the first diagram with a selection,
        /// Fingers, and its enclosing TabItem is selected. The same search runs when no diagram is
        /// visible. If no diagram has a selection, nothing changes.
        /// </summary>
        void RefreshSelection()
        {
            var c = Trees.FirstOrDefault(x => x.IsVisible);
            if (c == null || c.SelectedItem == null)
            {
                c = Trees.FirstOrDefault(t => t.SelectedItem != null);
                if (c != null)
                {
                    // Wee need to change the tab so that the user knows where the bone can be edited
                    var tab = zensaNix.ControlHelper.FindLogicalAncestor<TabItem>(c);
                    tab.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Pushes a user's choice in the visible diagram to Doc. Hidden diagrams are also updated
        /// by SelectedBonePropertyChanged, and their events are ignored here.
        /// </summary>
        void TabItems_SelectionChanged(object sender, EventArgs e)
        {
            var c = (BoneSelector)sender;
            if (!c.IsVisible)
                return;
            // Skipped during SelectedBonePropertyChanged, so a value just copied from the property
            // is not written straight back to Doc.
            if (!SelectionUpdateNeeded)
            {
                // A cleared selection clears Doc.SelectedBone. A selection is resolved through
                // FindBone only when Doc has a Character3D; otherwise Doc is left unchanged.
                if (c.SelectedItem == null)
                    Doc.SelectedBone = null;
                else if (Doc.Character3D != null)
                    Doc.SelectedBone = c.SelectedItem.FindBone(Doc.Character3D);
            }
        }

        /// <summary>
        /// Passes the highlighted node of the visible diagram, rather than the selected one, to
        /// Doc.HighlightBone. It passes null when nothing is highlighted and does nothing when
        /// there is no Character3D. Unlike TabItems_SelectionChanged, it does not check
        /// SelectionUpdateNeeded.
        /// </summary>
        void TabItemsFacial_SelectionChanged(object sender, EventArgs e)
        {
            var c = (BoneSelector)sender;
            if (!c.IsVisible)
                return;
            if (Doc.Character3D != null)
            {
                var bone = c.GetHighlightedItem() == null ? null : c.GetHighlightedItem().FindBone(Doc.Character3D);
                Doc.HighlightBone(bone, false);
            }
        }
    }
}
