/*
 * Keeps a most-recent-first list of entries, stored through RegistryHelper as an XML-serialised
 * array under registryKey, and builds WPF menu items from it. Every operation re-reads the stored
 * array, changes a copy and writes it back, so no list is held between calls. Menu items carry
 * their entry as DataContext. A click on the item runs the caller's callback, while a button click
 * inside it removes both the item and its stored entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using cytaRia;
using ixmeDex.MruList;

internal sealed class RecentFileList<T> where T : MruListEntry
{
    private static readonly Style MenuItemStyle;

    private readonly string registryKey;

    private readonly int maxCount;

    static RecentFileList()
    {
        MenuItemStyle = (Style)((ResourceDictionary)Application.LoadComponent(new Uri(ResourceStrings4.GetString(-194588109), UriKind.Relative)))[ResourceStrings4.GetString(-194588047)];
    }

    public RecentFileList(string registryKey, int maxCount)
    {
        if (string.IsNullOrEmpty(registryKey))
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194588029));
        }
        if (maxCount <= 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194588002));
        }
        this.registryKey = registryKey;
        this.maxCount = maxCount;
    }

    public void Remove(string filePath)
    {
        List<T> entries = new List<T>(LoadEntries());
        RemoveMatching(entries, filePath);
        SaveEntries(entries.ToArray());
    }

    public void Add(T entry)
    {
        List<T> entries = new List<T>(LoadEntries());
        // Every matching entry is dropped first, so each path appears once. With maxCount 3,
        // adding a new B to [A, B, C] gives [B, A, C], and adding D after that gives [D, B, A].
        RemoveMatching(entries, entry.FilePath);
        entries.Insert(0, entry);
        TrimToMaxCount(entries);
        SaveEntries(entries.ToArray());
    }

    private T[] LoadEntries()
    {
        // An empty array is the fallback passed for when nothing is stored.
        return RegistryHelper.RestoreXmlSerializableValue<T[]>(registryKey, new T[0]);
    }

    private void SaveEntries(T[] entries)
    {
        RegistryHelper.StoreXmlSerializableValueForCurrentUser(registryKey, entries);
    }

    private void RemoveMatching(List<T> entries, string filePath)
    {
        int index = 0;
        // RemoveAt shifts the next entry into index, so the search restarts at the same index and
        // misses none.
        while ((index = entries.FindIndex(index, entry => entry.IsMatch(filePath))) >= 0)
        {
            entries.RemoveAt(index);
        }
    }

    private void TrimToMaxCount(List<T> entries)
    {
        while (entries.Count > maxCount)
        {
            // Removing at maxCount on each pass cuts the oldest tail and keeps the first maxCount
            // entries.
            entries.RemoveAt(maxCount);
        }
    }

    public IEnumerable<T> GetEntries()
    {
        return LoadEntries();
    }

    public IEnumerable<string> GetFileNames()
    {
        return GetEntries().Select(entry => entry.FilePath);
    }

    public T FindByPath(string filePath)
    {
        // Unlike Add and Remove, which rely on the entry's IsMatch, this compares FilePath alone,
        // ignoring case under the current culture.
        return GetEntries().FirstOrDefault(entry => string.Equals(entry.FilePath, filePath, StringComparison.CurrentCultureIgnoreCase));
    }

    public int AddMenuItems(ItemCollection items, Action<T> callback, int maxItems)
    {
        return AddMenuItems(items, (menuItem, entry) => callback(entry), maxItems);
    }

    public int AddMenuItems(ItemCollection items, Action<MenuItem, T> callback, int maxItems)
    {
        if (items == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194587991));
        }
        if (callback == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194587996));
        }
        T[] entries = LoadEntries();
        int count = 0;
        // One pair of handlers serves all items. Each handler finds its entry through the sender's
        // DataContext.
        RoutedEventHandler entryClickHandler = (sender, e) => InvokeForItem((MenuItem)sender, callback);
        RoutedEventHandler removeClickHandler = (sender, e) => RemoveMenuItem((MenuItem)sender);
        // The first maxItems stored entries, which are the newest, are chosen before sorting. The
        // menu therefore shows the newest entries in title order.
        foreach (T entry in entries.Take(maxItems).OrderBy(entry => entry.Title))
        {
            MenuItem menuItem = new MenuItem { DataContext = entry, Style = MenuItemStyle };
            menuItem.Click += entryClickHandler;
            // This handler listens for ButtonBase clicks bubbling up from inside the item,
            // separately from the item's own Click.
            menuItem.AddHandler(ButtonBase.ClickEvent, removeClickHandler);
            items.Add(menuItem);
            count++;
            // Parent is known only once the item has been added to items. Marking it a shared size
            // scope lets SharedSizeGroup columns in the items' style line up.
            UIElement parent = menuItem.Parent as UIElement;
            if (parent != null)
            {
                Grid.SetIsSharedSizeScope(parent, true);
            }
        }
        return count;
    }

    private T GetEntry(MenuItem menuItem)
    {
        return menuItem.DataContext as T;
    }

    private void InvokeForItem(MenuItem menuItem, Action<MenuItem, T> callback)
    {
        T entry = GetEntry(menuItem);
        if (entry != null)
        {
            callback(menuItem, entry);
        }
    }

    private void RemoveMenuItem(MenuItem menuItem)
    {
        T entry = GetEntry(menuItem);
        ItemsControl parent = (ItemsControl)menuItem.Parent;
        int index = parent.Items.IndexOf(menuItem);
        parent.Items.RemoveAt(index);
        // index now names the item that followed the removed one. If the removed item stood alone
        // between separators or list ends, one bordering separator is collapsed. For example,
        // removing X from [Sep, X, Sep, Y] hides the first Sep.
        bool separatorBefore = index > 0 && parent.Items[index - 1] is Separator;
        bool separatorAfter = index < parent.Items.Count && parent.Items[index] is Separator;
        if ((index == 0 || separatorBefore) && (index == parent.Items.Count || separatorAfter))
        {
            if (separatorBefore)
            {
                ((Separator)parent.Items[index - 1]).Visibility = Visibility.Collapsed;
            }
            else if (separatorAfter)
            {
                ((Separator)parent.Items[index]).Visibility = Visibility.Collapsed;
            }
        }
        // The entry is also dropped from the stored list.
        Remove(entry.FilePath);
    }
}
