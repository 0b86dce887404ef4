/*
 * Handles pointer input over the scene for selecting and highlighting bones and markers. Both
 * input handlers share one pick, GetSchemaWidgetUnderPoint. When pe.CanActivate() is true,
 * CanRemoveItem sets the selection or resizes the document from a marker index pair. RemoveItem
 * acts only in edit mode when pe is not blocked; it updates the hover highlight, remembering the
 * last hovered object in _HighlightedObject so work is done only when that object changes. Detach
 * clears the highlights and the remembered object.
 */
using System;
using System.Windows;

internal sealed class BoneSelectionTool : SceneBoundBehavior
{
    /// <summary>
    /// Holds a BoneVisual, a marker index tuple or a picked widget. RemoveItem uses its type to
    /// decide which highlight to clear.
    /// </summary>
    private object _HighlightedObject;

    protected override void OnDocumentChanged()
    {
    }

    public override void Detach()
    {
        _HighlightedObject = null;
        GetScene().HighlightBone(null, false);
        GetScene().MarkerLayer.SetHighlightedMarker(null);
        base.Detach();
    }

    public override bool CanAcceptItem(OverlayRules pe)
    {
        return false;
    }

    public override bool CanRemoveItem(OverlayRules pe)
    {
        // Returns true when the pick was handled. This covers a bone, a marker pair, an imported
        // bone, or empty space, which clears both selections. Any other widget returns false.
        if (pe.CanActivate())
        {
            BoneVisual schemaElement;
            Tuple<int, int> crossingMarkerIndices;
            RenderableBase schemaWidget = GetSchemaWidgetUnderPoint(pe, out schemaElement, out crossingMarkerIndices);
            // A BoneVisual takes priority over a marker pair, and a marker pair takes priority
            // over a BoneRenderer.
            if (schemaElement != null)
            {
                GetScene().SelectedBone = schemaElement.GetBone();
                GetScene().SelectedImportedBone = null;
            }
            else if (crossingMarkerIndices != null)
            {
                GetDocument().Resize(crossingMarkerIndices.Item1, crossingMarkerIndices.Item2);
            }
            else if (schemaWidget is BoneRenderer)
            {
                GetScene().SelectedBone = null;
                GetScene().SelectedImportedBone = (schemaWidget as BoneRenderer).GetRootBone();
            }
            else if (schemaWidget == null)
            {
                GetScene().SelectedBone = null;
                GetScene().SelectedImportedBone = null;
            }
            else
                return false;

            return true;
        }

        return false;
    }

    public override void RemoveItem(OverlayRules pe)
    {
        if (!pe.IsBlocked() && GetScene().IsInEditMode)
        {
            BoneVisual schemaElement;
            Tuple<int, int> crossingMarkerIndices;
            RenderableBase schemaWidget = GetSchemaWidgetUnderPoint(pe, out schemaElement, out crossingMarkerIndices);

            // The priority is bone visual, then marker pair, then the widget. A MarkerOverlay with
            // no selected marker falls through to the overlay itself. The comparison below is by
            // reference, because both sides are typed object.
            var objUnderCursor = schemaElement ?? crossingMarkerIndices as object ?? schemaWidget;
            if (objUnderCursor != _HighlightedObject)
            {
                if (schemaElement != null)
                    GetScene().HighlightBone(schemaElement.GetBone(), false);
                else if (schemaWidget is BoneRenderer)
                    GetScene().HighlightImportedBone((schemaWidget as BoneRenderer).GetRootBone(), false);
                else if (_HighlightedObject is BoneVisual)
                    GetScene().HighlightBone(null, false);
                else if (_HighlightedObject is BoneRenderer)
                    GetScene().HighlightImportedBone(null, false);

                // Marker highlighting is handled apart from bone highlighting, and End is called
                // whenever the marker highlight is set or cleared.
                if (crossingMarkerIndices != null)
                {
                    GetScene().MarkerLayer.SetHighlightedMarker(crossingMarkerIndices);
                    GetDocument().End();
                }
                else if (_HighlightedObject is Tuple<int, int>)
                {
                    GetScene().MarkerLayer.SetHighlightedMarker(null);
                    GetDocument().End();
                }

                _HighlightedObject = objUnderCursor;
            }
        }
    }

    public override void AddItem(OverlayRules pe)
    {
    }

    public override bool HandleMouseWheel(OverlayRules pe)
    {
        return false;
    }

    private RenderableBase GetSchemaWidgetUnderPoint(OverlayRules pe, out BoneVisual schemaElement, out Tuple<int, int> crossingMarkerIndices)
    {
        // Picks once at the pointer offset. schemaElement is non-null only for a BoneVisual. The
        // indices are non-null only for a MarkerOverlay that reports a selected marker.
        var schemaWidget = GetScene().Pick(pe.GetOffset());
        schemaElement = schemaWidget as BoneVisual;
        var schemaPanel = schemaWidget as MarkerOverlay;
        crossingMarkerIndices = schemaPanel != null ? schemaPanel.GetSelectedMarker() : null;
        return schemaWidget;
    }
}
