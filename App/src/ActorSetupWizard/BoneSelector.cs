using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using cytaRia;
using zensaNix;

namespace ActorSetupWizard;

/// <summary>
/// Displays a skeleton viewer for the given skeleton.
/// </summary>
internal sealed partial class BoneSelector : UserControl
{
    #region Fields

    /// <summary>
    /// Last highlighted bone.
    /// </summary>
    private BoneNode highlightedItem;

    private Rect imageBounds;

    private Vector imageCenter;

    private double imageScale = 1;

    private Vector imageOffset;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of BoneSelector
    /// </summary>
    public BoneSelector()
    {
        this.InitializeComponent();
    }

    #endregion

    public IReadOnlyCollection<BoneNode> Items
    {
        get => itemsCollection;
        set
        {
            itemsCollection = value;
            this.listBox.ItemsSource = Items.Where(h => h.HasChildren).ToArray();

            if (this.highlightedItem is not null)
            {
                // If highlighted item is no longer in collection, remove highlight.
                if (!Items.Contains(this.highlightedItem))
                    this.SetHighlightedItem(null);
            }

            if (this.SelectedItem is not null && !this.Items.Contains(this.SelectedItem))
                this.SelectedItem = null;

            this.UpdateSelectedItem();
            this.UpdateImageBounds();
        }
    }
    private IReadOnlyCollection<BoneNode> itemsCollection = new BoneNode[0];
    public Geometry ChevronGeometry
    {
        get => ChevronGeometryElement.Geometry;
        set
        {
            ChevronGeometryElement.Geometry = value;
            UpdateImageBounds();
        }
    }

    public BoneNode SelectedItem
    {
        get => (BoneNode)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register(nameof(SelectedItem), typeof(BoneNode), typeof(BoneSelector),
            new PropertyMetadata(OnSelectedItemPropertyChanged));

    public event EventHandler SelectedItemChanged;

    private static void OnSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BoneSelector)d).OnSelectedItemChanged();
    }

    public BoneNode HighlightedItem() => this.highlightedItem;

    private void SetHighlightedItem(BoneNode value)
    {
        if (!ReferenceEquals(value, this.highlightedItem))
        {
            var oldValue = this.highlightedItem;
            this.highlightedItem = value;
            OnHighlightedItemChanged(oldValue);
        }
    }

    public event EventHandler HighlightChanged;

    // Methods

    private void OnSelectedItemChanged()
    {
        UpdateSelectedItem();
        if (this.SelectedItem is not null)
            this.listBox.ScrollIntoView(this.SelectedItem);

        DelegateHelper.RaiseEvent(this, this.SelectedItemChanged);
    }

    private void OnHighlightedItemChanged(BoneNode oldValue)
    {
        UpdateSelectedItem();
        if (oldValue is not null)
            oldValue.IsHighlighted = false;
        if (this.HighlightedItem() is not null)
        {
            this.HighlightedItem().IsHighlighted = true;
            this.listBox.ScrollIntoView(this.HighlightedItem());
        }
        DelegateHelper.RaiseEvent(this, this.HighlightChanged);
    }

    /// <summary>
    /// Updates highlighted and selected bones.
    /// </summary>
    private void UpdateSelectedItem()
    {
        UpdateOtherBonesGeometry();
        UpdateGeometry(this.SelectedItem == this.HighlightedItem() ? null : this.SelectedItem,
            this.SelectedItemGeometry, this.SelectedBoneGeometry);
        UpdateGeometry(this.HighlightedItem(), this.HighlightedItemGeometry, this.HighlightedBoneGeometry);
    }

    private void UpdateOtherBonesGeometry()
    {
        var bones = this.itemsCollection.Where(h => h.HasChildren && h != this.SelectedItem && h != this.HighlightedItem());
        var geometries = bones.SelectMany(h => h.BoneGeometries);
        this.AllBonesGeometryElement.Geometry = new GeometryGroup { Children = new GeometryCollection(geometries), FillRule = FillRule.Nonzero };

        var shapes = bones.Select(h => h.SpeakingFaceShapeGeometry);
        var speakingFaceGeometry = new GeometryGroup { Children = new GeometryCollection(shapes) };
        this.AllSpeakingFaceShapesGeometryElement.Geometry = speakingFaceGeometry;
    }

    private static void UpdateGeometry(BoneNode bone, GeometryDrawing jointGeometry, GeometryDrawing boneGeometry)
    {
        if (bone is null)
        {
            jointGeometry.Geometry = null;
            boneGeometry.Geometry = null;
        }
        else
        {
            jointGeometry.Geometry = bone.SpeakingFaceShapeGeometry;
            boneGeometry.Geometry = new GeometryGroup
            {
                Children = new GeometryCollection(bone.BoneGeometries),
                FillRule = FillRule.Nonzero
            };
        }
    }

    private void UpdateImageBounds()
    {
        this.imageBounds = this.ViewerDrawingGroup.Bounds;
        this.imageCenter = ((Vector)this.imageBounds.TopLeft + (Vector)this.imageBounds.BottomRight) / 2;
    }

    private void ViewerBackground_MouseLeave(object sender, MouseEventArgs e)
    {
        this.SetHighlightedItem(null);
    }

    private void ViewerBackground_Highlighting(object sender, MouseEventArgs e)
    {
        this.SetHighlightedItem(GetItemAtPoint(e));
    }

    private void ViewerBackground_Selecting(object sender, MouseButtonEventArgs e)
    {
        this.SelectedItem = GetItemAtPoint(e);
    }

    private void ListBox_Highlighting(object sender, MouseEventArgs e)
    {
        this.SetHighlightedItem(GetItemAtPosition(e));
    }

    private void ListBox_MouseLeave(object sender, MouseEventArgs e)
    {
        this.SetHighlightedItem(null);
    }

    private BoneNode GetItemAtPoint(MouseEventArgs e)
    {
        var mousePosition = GetImagePosition(e);
        var itemsWithMousePosition = from bone in this.Items
                                     where bone.HasChildren && bone.IsPositionInGridCell(mousePosition)
                                     select bone;

        BoneNode item = itemsWithMousePosition.FirstOrDefault(h => h.IsPositionInSpeakingFaceShape(mousePosition));
        if (item is not null)
            return item;

        return itemsWithMousePosition.FirstOrDefault(h => h.IsPositionInBone(mousePosition));
    }

    private Point GetImagePosition(MouseEventArgs e)
    {
        var mousePosition = (Vector)e.GetPosition(this.ViewerImageElement);
        return (Point)(this.imageCenter + (mousePosition - this.imageOffset) * this.imageScale);
    }

    private BoneNode GetItemAtPosition(MouseEventArgs e)
    {
        var point = e.GetPosition(this.listBox);

        if (this.listBox.InputHitTest(point) is not DependencyObject source)
            return null;

        var listBoxItem = source as ListBoxItem ?? ControlHelper.FindVisualAncestor<ListBoxItem>(source);
        return listBoxItem is null ? null : (BoneNode)listBoxItem.DataContext;
    }

    // Events

    private void ViewerImage_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (this.ViewerImageElement.ActualWidth > 0 && this.ViewerImageElement.ActualHeight > 0)
        {
            this.imageScale = Math.Max(this.imageBounds.Width / this.ViewerImageElement.ActualWidth,
                this.imageBounds.Height / this.ViewerImageElement.ActualHeight);

            this.imageOffset = new Vector(this.ViewerImageElement.ActualWidth / 2, this.ViewerImageElement.ActualHeight / 2);
        }
    }
}
