/*
 * Writes DMX data as indented text to a file path. VisitElement first walks the element graph by
 * reflection to count how often each element is reached. It then writes the root element in full,
 * followed by each element reached more than once, while nested occurrences of those shared
 * elements become references by id. VisitNode instead writes each root value of a
 * DmxReferenceResolver. Each visit opens a new StreamWriter on the same path, which replaces the
 * file's contents, writes a header and closes the writer again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D11;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;
using evveTix.Optics;

public sealed partial class DmxTextWriter : ExportVisitorBase {
    private string filePath;
    /// <summary>
    /// Assigned at the start of each visit and disposed and nulled at its end; every write helper
    /// assumes a visit is in progress.
    /// </summary>
    private System.IO.TextWriter writer;
    /// <summary>
    /// Built by CollectSharedElements for VisitElement only. IsShared indexes it directly, so any
    /// element it is asked about must have been counted first.
    /// </summary>
    private System.Collections.Generic.Dictionary<evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement, int>
        referenceCounts;
    /// <summary>
    /// Holds the elements counted more than once, in dictionary enumeration order; VisitElement
    /// writes each of them at top level after the root.
    /// </summary>
    private System.Collections.Generic.List<evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement> sharedElements;

    public DmxTextWriter(string path) {
        filePath = path;
    }

    public override void VisitNode(DmxReferenceResolver a) {
        writer = new System.IO.StreamWriter(filePath);
        WriteHeader();
        WriteRootValues(a);
        writer.Close();
        writer.Dispose();
        writer = null;
    }

    public override void VisitElement(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement a) {
        // Counting has to finish before writing starts, because WriteElement consults IsShared for
        // nested elements and element fields.
        CollectSharedElements(a);
        writer = new System.IO.StreamWriter(filePath);
        WriteHeader();
        WriteElement(a, 0);
        writer.WriteLine();
        writer.WriteLine();
        // Shared elements are written at depth 0, where IsShared does not turn them into
        // references, so each gets a full body carrying the id that the nested references repeat.
        for (int c = 0; c < sharedElements.Count; c++) {
            WriteElement(sharedElements[c], 0);
            writer.WriteLine();
            writer.WriteLine();
        }

        writer.Close();
        writer.Dispose();
        writer = null;
    }

    private void WriteHeader() {
        writer.WriteLine(new ResourceHeader(true));
    }

    private void WriteRootValues(DmxReferenceResolver a) {
        // Each root value is followed by a line end and then a blank line, including the last one.
        for (int c = 0; c < a.RootValues.Length; c++) {
            WriteValue(a.RootValues[c], 0);
            writer.WriteLine();
            writer.WriteLine();
        }
    }

    private void WriteIndent(int a) {
        for (int c = 0; c < a; c++) {
            writer.Write('\t');
        }
    }

    /// <summary>
    /// The text is written raw between two copies of the same resource string, and nothing inside
    /// it is escaped.
    /// </summary>
    private void WriteQuoted(string text) {
        writer.Write(ResourceStrings4.GetString(-194546952));
        writer.Write(text);
        writer.Write(ResourceStrings4.GetString(-194546952));
    }

    /// <summary>
    /// c is the indent depth. A value with SubKeys becomes its type string plus a nested block of
    /// key/value pairs at depth c+1. Any other value becomes its type string, a space, and then a
    /// value array, a primitive array or a single primitive, chosen by Type.
    /// </summary>
    private void WriteValue(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxValue a, int c) {
        WriteQuoted(a.TypeString);
        if (a.SubKeys != null) {
            writer.WriteLine();
            WriteIndent(c);
            writer.WriteLine(ResourceStrings4.GetString(-194571964));
            foreach (System.Collections.Generic.KeyValuePair<string, evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxValue> h in
                a.SubKeys) {
                WriteIndent(c + 1);
                WriteQuoted(h.Key);
                writer.Write(' ');
                WriteValue(h.Value, c + 1);
                writer.WriteLine();
                // An extra indented line break follows nested blocks but not plain values.
                if (h.Value.SubKeys != null) {
                    WriteIndent(c + 1);
                    writer.WriteLine();
                }
            }

            WriteIndent(c);
            writer.Write(ResourceStrings4.GetString(-194571940));
            return;
        }

        writer.Write(' ');
        // AT_ELEMENT_ARRAY items are DmxValues and go back through WriteValue; other array types
        // are written item by item with WritePrimitive.
        if (a.Type == evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_ELEMENT_ARRAY) {
            WriteValueArray((evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxValue[])a.Value, c);
            return;
        }

        if (DmxTypeMapper.IsArrayType(a.Type)) {
            WriteArray((System.Array)a.Value, c);
            return;
        }

        WritePrimitive(a.Value, c);
    }

    /// <summary>
    /// Opens a block, writes one item per line at depth c+1 with a separator after all but the
    /// last, and closes the block at depth c; an empty array gives an empty block.
    /// </summary>
    private void WriteValueArray(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxValue[] a, int c) {
        writer.WriteLine();
        WriteIndent(c);
        writer.WriteLine(ResourceStrings4.GetString(-194539613));
        for (int e = 0; e < a.Length; e++) {
            WriteIndent(c + 1);
            WriteValue(a[e], c + 1);
            if (e < a.Length - 1) {
                writer.Write(ResourceStrings4.GetString(-194558468));
            }

            writer.WriteLine();
        }

        WriteIndent(c);
        writer.Write(ResourceStrings4.GetString(-194556714));
    }

    /// <summary>
    /// Same layout as WriteValueArray, but items are read through Array.GetValue and written by
    /// WritePrimitive.
    /// </summary>
    private void WriteArray(System.Array a, int c) {
        writer.WriteLine();
        WriteIndent(c);
        writer.WriteLine(ResourceStrings4.GetString(-194539613));
        for (int e = 0; e < a.Length; e++) {
            WriteIndent(c + 1);
            WritePrimitive(a.GetValue(e), c + 1);
            if (e < a.Length - 1) {
                writer.Write(ResourceStrings4.GetString(-194558468));
            }

            writer.WriteLine();
        }

        WriteIndent(c);
        writer.Write(ResourceStrings4.GetString(-194556714));
    }

    private void WriteFormat(string format, object[] args) {
        // The invariant culture keeps formatted output independent of the machine's locale
        // settings.
        writer.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args));
    }

    private void WriteElementArray(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement[] a, int c) {
        writer.WriteLine();
        WriteIndent(c);
        writer.WriteLine(ResourceStrings4.GetString(-194539613));
        // A null array is written as an empty block rather than skipped, so the field still
        // appears in the output.
        if (a != null) {
            for (int e = 0; e < a.Length; e++) {
                WriteIndent(c + 1);
                WriteElement(a[e], c + 1);
                if (e < a.Length - 1) {
                    writer.Write(ResourceStrings4.GetString(-194558468));
                }

                writer.WriteLine();
            }
        }

        WriteIndent(c);
        writer.Write(ResourceStrings4.GetString(-194556714));
    }

    /// <summary>
    /// Chooses the form from the field's declared type, not from the runtime value. Element types
    /// go to WriteElement with no type prefix. Element arrays go to WriteElementArray, other arrays
    /// to WriteArray and everything else to WritePrimitive, each after the quoted DMX type name.
    /// </summary>
    private void WriteField(System.Type a, object c, int e) {
        if (typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement).IsAssignableFrom(a)) {
            WriteElement(c as evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement, e);
            return;
        }

        WriteQuoted(GetDmxTypeName(a));
        writer.Write(' ');
        if (a.IsArray) {
            if (typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement).IsAssignableFrom(a.GetElementType())) {
                WriteElementArray(c as evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement[], e);
                return;
            }

            // A null non-element array is replaced by an empty object array, so an empty block is
            // written.
            WriteArray((System.Array)c ?? new object[0], e);
            return;
        }

        WritePrimitive(c, e);
    }

    private void WriteElement(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement a, int c) {
        // A null element writes a format string filled with the element type name, so the field
        // still has an entry.
        if (a == null) {
            writer.Write(ResourceStrings4.GetString(-194539938), DmxTypeMapper.GetTypeName(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType
                .AT_ELEMENT));
            return;
        }

        // Shared elements below depth 0 are written as a reference carrying the element type name
        // and the element's id; their full body is written once at top level by VisitElement.
        if (IsShared(a) && c > 0) {
            writer.Write(ResourceStrings4.GetString(-194539923), DmxTypeMapper.GetTypeName(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_ELEMENT),
                a.id);
            return;
        }

        WriteQuoted(a.GetDmxClassName());
        writer.WriteLine();
        WriteIndent(c);
        writer.WriteLine(ResourceStrings4.GetString(-194571964));
        WriteIndent(c + 1);
        // Each full element first gets two fixed entries, one carrying its id and one its name
        // with the string type name, before its own fields.
        writer.WriteLine(ResourceStrings4.GetString(-194539905), ResourceStrings4.GetString(-194549043), ResourceStrings4.GetString(-194539897), a.id);
        WriteIndent(c + 1);
        writer.WriteLine(ResourceStrings4.GetString(-194539905), ResourceStrings4.GetString(-194549184),
            DmxTypeMapper.GetTypeName(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_STRING), a.name);
        // Only public instance fields declared on the runtime type itself are written; inherited
        // fields and properties are left out. CountReferences uses the same filter, so counting
        // and writing see the same fields.
        foreach (System.Reflection.FieldInfo m in a.GetType().GetFields(System.Reflection.BindingFlags
                     .DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)) {
            WriteIndent(c + 1);
            WriteQuoted(m.Name);
            writer.Write(' ');
            object n = m.GetValue(a);
            WriteField(m.FieldType, n, c + 1);
            writer.WriteLine();
            // An indented line break follows each non-shared nested element, matching the spacing
            // after nested value blocks.
            if (n is evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement &&
                !IsShared(n as evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement)) {
                WriteIndent(c + 1);
                writer.WriteLine();
            }
        }

        WriteIndent(c);
        writer.Write(ResourceStrings4.GetString(-194571940));
    }

    private string GetDmxTypeName(System.Type a) {
        return DmxTypeMapper.GetTypeName(DmxTypeMapper.GetDmxType(a));
    }

    private void CollectSharedElements(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement a) {
        // The counts are rebuilt on every call, so counts from an earlier visit do not carry over.
        referenceCounts =
            new System.Collections.Generic.Dictionary<evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement, int>(
                1024);
        CountReferences(a);
        sharedElements = new System.Collections.Generic.List<evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement>(
            referenceCounts.Count);
        foreach (System.Collections.Generic.KeyValuePair<evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement,
                     int> e in referenceCounts) {
            if (e.Value > 1) {
                sharedElements.Add(e.Key);
            }
        }
    }

    /// <summary>
    /// Every visit, first or repeated, increments the element's count and walks its fields again.
    /// The children of an element reached twice are therefore counted twice as well and end up
    /// shared too.
    /// </summary>
    private void CountReferences(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement a) {
        if (a != null) {
            if (referenceCounts.ContainsKey(a)) {
                referenceCounts[a] += 1;
            }
            else {
                referenceCounts.Add(a, 1);
            }

            object m;
            foreach (System.Reflection.FieldInfo h in a.GetType()
                         .GetFields(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance |
                                    System.Reflection.BindingFlags.Public)) {
                m = h.GetValue(a);
                if (m is evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement) {
                    CountReferences(m as evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement);
                }
                else
                if (h.FieldType.IsArray &&
                    typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement).IsAssignableFrom(h.FieldType
                        .GetElementType())) {
                    // Element-array fields are walked item by item; a null array is skipped, and
                    // null items stop at the null check at the top.
                    evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement[] t =
                        m as evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement[];
                    if (t != null) {
                        foreach (evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement child in t) {
                            CountReferences(child);
                        }
                    }
                }
            }
        }
    }

    private bool IsShared(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement a) {
        return referenceCounts[a] > 1;
    }
}
