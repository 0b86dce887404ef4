/*
 * Presents a batch of capture-session items for data binding and edits that batch in place. The
 * batch lives in a DocumentState whose Current list is the single source of truth. Every edit
 * changes that list and then calls RefreshItems, which rebuilds the read-only Items snapshot of
 * BatchItemView wrappers and raises change notifications so bound views re-read the derived
 * properties. Batch files are read and written as UTF-8 text through ProjectItemList parsing and
 * ToString, and ExportState with RestoreState carries both the file path and the serialized list.
 * While recording is on, TryRecordItem appends items built from the session's current project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;

public sealed class BatchViewModel : INotifyPropertyChanged
{
    public readonly MotionCaptureSession Project;
    /// <summary>
    /// Never null after construction, because the constructor goes through ResetDocument and
    /// SetDocument rejects null.
    /// </summary>
    DocumentState document;

    /// <summary>
    /// Replaced as a whole by RefreshItems and never updated in place, so a held BatchItemView
    /// belongs to the snapshot that was current when it was obtained.
    /// </summary>
    IList<BatchItemView> items;
    /// <summary>
    /// Called by TryRecordItem with the source's string form. When it is null every source passes,
    /// and a false or null answer from it is returned to the caller unchanged.
    /// </summary>
    public Func<string, bool?> recordingFilter;
    bool isInRecording;

    private static readonly Encoding BatchEncoding = Encoding.UTF8;

    internal BatchViewModel(MotionCaptureSession session)
    {
        if (session == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567327));
        }
        this.Project = session;

        // Goes through SetDocument so that items is built before any property getter can read it.
        ResetDocument();
    }

    internal DocumentState GetDocument()
    {
        return document;
    }

    internal void SetDocument(DocumentState value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567300));
        }
        document = value;
        RefreshItems();
    }

    public void RefreshItems()
    {
        IList<ProjectBatchItem> sourceItems = GetDocument().Current.Items;
        int count = sourceItems.Count;

        // Each view gets its item, its position and the total count at build time, so the snapshot
        // has to be rebuilt after every change to the list.
        items = Enumerable.Range(0, count).Select(i => new BatchItemView(sourceItems[i], i, count)).ToList().AsReadOnly();

        // Seven notifications follow so that every dependent property is re-read after a rebuild.
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567305));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567289));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567253));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567257));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567224));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567205));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567186));
    }

    public void ResetDocument()
    {
        SetDocument(new DocumentState());
    }

    /// <summary>
    /// Load a Batch of Capture sessions from a Batch File
    /// </summary>
    public void LoadBatch(string pathname)
    {
        if (string.IsNullOrEmpty(pathname))
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567169));
        }
        // Made absolute so the document records a path that does not depend on the current
        // directory.
        pathname = Path.GetFullPath(pathname);

        // A parse failure throws and leaves the current document untouched, and I/O errors from
        // the read propagate as they are.
        if (ProjectItemList.TryParse(File.ReadAllText(pathname, BatchEncoding), out var loadedBatchFile))
        {
            SetDocument(new DocumentState(pathname, loadedBatchFile));
            UpdateIsRecording();
        }
        else
        {
            throw new ApplicationException(ResourceStrings4.GetString(-194567670));
        }
    }

    public void SaveBatch(string pathname)
    {
        if (string.IsNullOrEmpty(pathname))
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567634));
        }
        pathname = Path.GetFullPath(pathname);

        // The file is written before SaveAs, so a failed write throws before the document is told
        // of the new path.
        File.WriteAllText(pathname, GetDocument().Current.ToString(), BatchEncoding);

        GetDocument().SaveAs(pathname);
        // The list itself is unchanged here, so items are not rebuilt and only four notifications
        // are raised.
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567305));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567289));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567205));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567186));
    }

    public static bool IsSupportedFile(string pathname)
    {
        return FileTypeDefaults.DefaultFileType.IsMatchingExtension(pathname);
    }

    public BatchProcessor CreateSession(Dispatcher dispatcher, Func<string, bool> reportError)
    {
        return (BatchProcessor)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "(q$f]Yd(KQ", new object[] { this, dispatcher, reportError });
    }

    public void ToggleRecording()
    {
        IsInRecording = !IsInRecording;
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567623));
        UpdatePropertyChanged(ResourceStrings4.GetString(-194567224));
    }

    private void UpdateDependentProperties()
    {
        ResourceLoader.GetInvoker().Run(ResourceLoader.GetResourceStream(), "[^EQQYd(J<", new object[] { this });
    }

    private void UpdateIsRecording()
    {
        ResourceLoader.GetInvoker().Run(ResourceLoader.GetResourceStream(), "f!VrqYd(J?", new object[] { this });
    }

    public void RemoveItem(BatchItemView item)
    {
        // The value from CurrentFrame() is used as the item's index in the document list, so a
        // view from an older snapshot may carry a stale index.
        GetDocument().Current.Items.RemoveAt(item.CurrentFrame());
        RefreshItems();
    }

    public void MoveItemUp(BatchItemView item)
    {
        // There is no bounds check here. Moving the first item up passes -1 and moving the last
        // item down passes Count, so callers must keep those two cases out.
        SwapElements(item.CurrentFrame() - 1, item.CurrentFrame());
    }

    public void MoveItemDown(BatchItemView item)
    {
        SwapElements(item.CurrentFrame(), item.CurrentFrame() + 1);
    }

    private void SwapElements(int firstIndex, int secondIndex)
    {
        // Swaps through a temporary and then rebuilds once. For example, indices 1 and 2 on
        // [A,B,C] give [A,C,B].
        var swap = GetDocument().Current.Items[firstIndex];
        GetDocument().Current.Items[firstIndex] = GetDocument().Current.Items[secondIndex];
        GetDocument().Current.Items[secondIndex] = swap;

        RefreshItems();
    }

    public KeyValuePair<string, string>[] GetItemPairs(BatchItemView item)
    {
        if (item != null)
        {
            int i = item.CurrentFrame();
            // GetChain gives the preset pathnames for this position, and each one is paired with
            // its file name for display.
            string[] presetPathnames = GetDocument().Current.GetChain(i);

            return presetPathnames.Select(d => new KeyValuePair<string, string>(d, BatchItemView.ToFileName(d))).ToArray();
        }
        // A null item yields an empty array instead of an exception.
        return new KeyValuePair<string, string>[0];
    }

    /// <summary>
    /// Returns false when recording is off, and returns the filter's own false or null when it
    /// rejects the source. Returns true when an item was appended, and null when the project is
    /// missing, cannot save, has no path, or the built item is not valid.
    /// </summary>
    internal bool? TryRecordItem(INamedItem source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567603));
        }

        if (!IsInRecording)
        {
            return false;
        }
        if (recordingFilter != null)
        {
            bool? filterResult = this.recordingFilter(source.ToString());

            // GetValueOrDefault counts a null answer as a rejection, but it is the null itself
            // that gets returned.
            if (!filterResult.GetValueOrDefault())
            {
                return filterResult;
            }
        }

        // BuildItem reads the project path, so an item is recorded only for a project that can
        // save and already has a path.
        if (Project.Project != null && Project.Project.CanSave && Project.Project.HasProjectPath())
        {
            var item = BuildItem(source);
            if (item.IsValid)
            {
                GetDocument().Current.Items.Add(item);
                RefreshItems();
                return true;
            }
        }
        return null;
    }

    ProjectBatchItem BuildItem(INamedItem source)
    {
        // The input pathname is the last entry of the chain that GetChain returns for the
        // project's path.
        ProjectBatchItem batchItem = new ProjectBatchItem()
        {
            InputProjectPathname = GetDocument().Current.GetChain(Project.Project.ProjectPath).Last(),
        };
        batchItem.SetDocument(source);
        // Takes the session's current frame and region of interest as they stand at the moment of
        // recording.
        batchItem.InitialFrame = Project.CurrentFrame;

        batchItem.SetStartFrame(Project.Project.RegionOfInterest.BeginFrame);
        batchItem.SetEndFrame(Project.Project.RegionOfInterest.EndFrame);

        // Each formatter that SettingsBindings reports for the source converts a value from the
        // session, and that value is stored under a key built from the same formatter.
        foreach (IValueFormatter formatter in SettingsBindings.SettingsWithCapability(source))
        {
            object value = formatter.Convert(Project);
            batchItem.customLimits.Add(new StoreKey(formatter)
            {
                Value = value
            });
        }

        return batchItem;
    }

    public void RenameItem(BatchItemView item, string outputPath)
    {
        if (item == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567592));
        }
        // Membership is checked against the current Items snapshot before the index from
        // CurrentFrame() is used.
        if (!this.Items.Contains(item))
        {
            throw new ArithmeticException(ResourceStrings4.GetString(-194567597));
        }
        if (string.IsNullOrEmpty(outputPath))
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567570));
        }

        // The list is rebuilt afterwards so the views show the new output path.
        int n = item.CurrentFrame();
        GetDocument().Current.SetOutputPath(n, outputPath);
        RefreshItems();
    }

    public void SetItemDescription(BatchItemView item, string inputPath)
    {
        if (item == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567559));
        }
        if (!this.Items.Contains(item))
        {
            throw new ArithmeticException(ResourceStrings4.GetString(-194567597));
        }
        if (string.IsNullOrEmpty(inputPath))
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567564));
        }

        // Uses the same index lookup and rebuild as RenameItem, but sets the input path.
        int n = item.CurrentFrame();
        GetDocument().Current.SetInputPath(n, inputPath);
        RefreshItems();
    }

    public string BatchName
    {
        get
        {
            // Without a pathname, a fixed resource string is shown in place of a file name.
            if (!GetDocument().HasPathname())
            {
                return ResourceStrings4.GetString(-194567537);
            }
            return BatchItemView.ToFileName(GetDocument().BatchPathname);
        }
    }

    public string BatchPathname
    {
        get
        {
            if (!GetDocument().HasPathname())
            {
                return null;
            }
            return GetDocument().BatchPathname;
        }
    }

    public IList<BatchItemView> Items
    {
        get { return items; }
    }

    public bool IsNotEmpty
    {
        get { return items.Count > 0; }
    }

    public bool IsNewEnabled
    {
        // New is offered whenever there is something to discard: items in the list or a document
        // tied to a file.
        get { return items.Count > 0 || GetDocument().HasPathname(); }
    }

    public bool IsInRecording { get => this.isInRecording; private set => isInRecording = value; }

    /// <summary>
    /// Run menu item is disabled if Batch is empty OR if all items are done
    /// </summary>
    public bool IsRunEnabled
    {
        get
        {
            if (IsNotEmpty)
            {
                IList<ProjectBatchItem> batchItems = GetDocument().Current.Items;
                // For example, three items with two Done and one not Done enable Run, while three
                // Done items disable it.
                return batchItems.Any(a => a.Status != evveTix.Batch.Model.BatchItemStatus.Done);
            }
            return false;
        }
    }

    public bool IsModified => GetDocument().IsModified;

    public event PropertyChangedEventHandler PropertyChanged;

    private void UpdatePropertyChanged(string property)
    {
        // The handler is copied to a local so that a handler removed between the check and the
        // call cannot lead to a null invocation.
        PropertyChangedEventHandler handler = this.PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(property));
        }
    }

    public BatchInfo ExportState()
    {
        BatchInfo state = new BatchInfo();
        // Captures both the file path and the in-memory list as text, so a restore brings back
        // unsaved edits too.
        state.BatchPathname = document.BatchPathname;
        state.SetBatchName(document.Current.ToString());
        return state;
    }

    public void RestoreState(BatchInfo state)
    {
        if (state == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194567524));
        }
        if (!string.IsNullOrEmpty(state.BatchPathname))
        {
            try
            {
                // Any failure to load, such as a missing file or a parse error, falls back to an
                // empty document.
                LoadBatch(state.BatchPathname);
            }
            catch (Exception)
            {
                ResetDocument();
            }
        }
        else
        {
            ResetDocument();
        }
        // If the saved text parses, it replaces the list contents and so wins over what the file
        // held. A file with two items and saved text with three leaves three items, and text that
        // fails to parse leaves the loaded file's items in place.
        if (ProjectItemList.TryParse(state.GetBatchName(), out var v))
        {
            this.document.Current.Items.Clear();
            foreach (var item in v.Items)
            {
                document.Current.Items.Add(item);
            }

            RefreshItems();
        }
    }
}
