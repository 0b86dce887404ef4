/*
 * Takes a DMX document's header, root values and GUID-keyed value map from a DmxReader, then links
 * element references to the values they name. Linking runs once, in the constructor. Every mapped
 * value and each of its sub-key values is visited. Each element reference gets its Object set to
 * the value with the matching GUID, or to null when no value has that GUID.
 */
using System;
using System.Collections.Generic;
using evveTix.MotionCapture;
using evveTix.CharacterAnimation.ImportExport;
using evveTix.CharacterAnimation;
using mc = evveTix.MotionCapture;
using System.Windows;
using cytaRia;
using cytaRia.Imaging;
using SharpDX.Toolkit.Graphics;
using ellaZa.Codecs;
using System.Collections.Concurrent;

public sealed class DmxReferenceResolver
{
    public ResourceHeader RootElement;
    public evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxValue[] RootValues;
    Dictionary<Guid, evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxValue> valuesById;
    public DmxReferenceResolver(DmxReader reader)
    {
        this.RootElement = reader.header;
        this.RootValues = reader.ReadValues();
        this.valuesById = reader.ReadValueMap();
        this.ResolveReferences();
    }
    void ResolveReferences()
    {
        // Rewire the indices
        foreach (var item in valuesById)
        {
            this.Resolve(item.Value);
            if (item.Value.SubKeys == null)
                continue;
            foreach (var subKey in item.Value.SubKeys)
            {
                this.Resolve(subKey.Value);
            }
        }
    }
    /// <summary>
    /// Handles single element references directly. Element-array entries are resolved recursively
    /// only when they have no sub-keys; entries with sub-keys are skipped here.
    /// </summary>
    void Resolve(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxValue val)
    {
        if (val.Type == evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_ELEMENT
            && val.Value is evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElementRef)
        {
            var key = ((evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElementRef)val.Value).GUID;
            // An unknown GUID sets Object to null, so a link from an earlier resolution is not
            // kept.
            if (valuesById.ContainsKey(key))
            {
                var referredVal = valuesById[key];
                ((evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElementRef)val.Value).Object = referredVal;
            }
            else
            {
                ((evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElementRef)val.Value).Object = null;
            }
        }
        if (val.Type == evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_ELEMENT_ARRAY)
        {
            // The cast assumes an AT_ELEMENT_ARRAY value holds a DmxValue array. Null entries in
            // it are skipped.
            var array = (evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxValue[])val.Value;
            foreach (var item in array)
            {
                if (item!= null && item.SubKeys == null)
                    this.Resolve(item);
            }
        }
    }
}
