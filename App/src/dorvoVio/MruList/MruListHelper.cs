using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace dorvoVio.MruList
{
	/// <summary>
	/// Helper class to manage MRU lists in menu and registry.
	/// </summary>
	/// <typeparam name="TEntry">Type of MRU entry</typeparam>
	internal class MruListHelper<TEntry> where TEntry : MruListEntry
	{
		private static readonly Style itemStyle;

		private readonly string registryValueName;
		private readonly int capacity;

		/// <summary>
		/// Runs once for each closed TEntry type. A missing resource or key makes the type
		/// unusable.
		/// </summary>
		static MruListHelper()
		{
			Uri source = new Uri("/MruList/MruListResources.xaml", UriKind.Relative);
			ResourceDictionary rd = (ResourceDictionary)Application.LoadComponent(source);
			itemStyle = (Style)rd["MruMenuItem"];
		}

		/// <summary>
		/// Initializes a new instance of the MruListHelper class.
		/// </summary>
		/// <param name="registryValueName">Name of the registry value to store MRU</param>
		/// <param name="capacity">Maximum number of items to keep</param>
		/// <exception cref="ArgumentOutOfRangeException">One of the arguments have an invalid value</exception>
		public MruListHelper(string registryValueName, int capacity)
		{
			if (string.IsNullOrEmpty(registryValueName))
			{
				throw new ArgumentOutOfRangeException("registryValueName");
			}
			if (capacity <= 0)
			{
				throw new ArgumentOutOfRangeException("capacity");
			}

			this.registryValueName = registryValueName;
			this.capacity = capacity;
		}

		/// <summary>
		/// Removes a file from MRU list.
		/// </summary>
		/// <param name="filePath">Path to file to remove</param>
		public void RemoveFilePathFromList(string filePath)
		{
			// Each change reads the registry afresh, edits the list and writes it all back;
			// nothing is cached.
			List<TEntry> list = new List<TEntry>(Restore());
			RemoveAllMatchingEntries(list, filePath);
			Store(list.ToArray());
		}

		/// <summary>
		/// Adds a new file to MRU list.
		/// </summary>
		/// <param name="entry">Entry of the file to add</param>
		public void PrependEntryToList(TEntry entry)
		{
			List<TEntry> list = new List<TEntry>(Restore());
			// A file appears at most once, at the front. With capacity 3, [A,B,C] plus B gives
			// [B,A,C]; then D gives [D,B,A].
			RemoveAllMatchingEntries(list, entry.FilePath);
			list.Insert(0, entry);

			ShrinkToCapacity(list);

			Store(list.ToArray());
		}

		private TEntry[] Restore()
		{
			return cytaRia.RegistryHelper.RestoreXmlSerializableValue(registryValueName, new TEntry[0]);
		}

		private void Store(TEntry[] entries)
		{
			cytaRia.RegistryHelper.StoreXmlSerializableValueForCurrentUser(registryValueName, entries);
		}

		private void RemoveAllMatchingEntries(List<TEntry> list, string filePath)
		{
			int i = 0;
			// The search resumes at i because a removal shifts the next entry into i. An empty
			// list ends the loop at once.
			while ((i = list.FindIndex(i, delegate(TEntry e) { return e.IsMatch(filePath); })) >= 0)
			{
				list.RemoveAt(i);
			}
		}

		private void ShrinkToCapacity(List<TEntry> list)
		{
			while (list.Count > capacity)
			{
				// Entries past capacity are dropped from the tail, where the oldest are.
				list.RemoveAt(capacity);
			}
		}

		/// <summary>
		/// Fills an ItemsControl collection with current MRU entries.
		/// </summary>
		/// <param name="items">Target collection</param>
		/// <param name="chooseHandler">Delegate, which is called when user chooses a specific MRU entry</param>
		/// <exception cref="ArgumentNullException">One of the arguments is a null reference</exception>
		public void FillMenu(ItemCollection items, Action<TEntry> chooseHandler)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			if (chooseHandler == null)
			{
				throw new ArgumentNullException("chooseHandler");
			}

			TEntry[] entries = Restore();

			RoutedEventHandler onMenuClick = delegate(object sender, RoutedEventArgs args) { OnMenuItemClick((MenuItem)sender, chooseHandler); };
			RoutedEventHandler onRemoveClick = delegate(object sender, RoutedEventArgs args) { OnRemoveEntryClick((MenuItem)sender); };

			// The menu is ordered by Title, not by recency.
			foreach (TEntry entry in Enumerable.OrderBy(entries, i => i.Title))
			{
				MenuItem item = new MenuItem { DataContext = entry, Style = itemStyle };

				item.Click += onMenuClick;
				// Catches Click bubbling from a button inside the item's style. This is separate
				// from the item's own Click.
				item.AddHandler(ButtonBase.ClickEvent, onRemoveClick);

				items.Add(item);
			}
		}

		private TEntry GetMenuItemEntry(MenuItem item)
		{
			return item.DataContext as TEntry;
		}

		private void OnMenuItemClick(MenuItem item, Action<TEntry> chooseHandler)
		{
			TEntry entry = GetMenuItemEntry(item);
			if (entry != null)
			{
				chooseHandler(entry);
			}
		}

		private void OnRemoveEntryClick(MenuItem item)
		{
			TEntry entry = GetMenuItemEntry(item);

			var itemsControl = (ItemsControl)item.Parent;

			int itemIndex = itemsControl.Items.IndexOf(item);
			itemsControl.Items.RemoveAt(itemIndex);

			// After the removal, the former neighbours sit at itemIndex-1 and itemIndex. For
			// [Sep,X,Sep], removing X gives [Sep,Sep], and one separator is then dropped.
			bool previousIsSeparator = itemIndex > 0 && itemsControl.Items[itemIndex - 1] is Separator;
			bool nextIsSeparator = itemIndex < itemsControl.Items.Count && itemsControl.Items[itemIndex] is Separator;

			bool removeNeighborSeparator = (itemIndex == 0 || previousIsSeparator) && (itemIndex == itemsControl.Items.Count || nextIsSeparator);

			if (removeNeighborSeparator)
			{
				if (previousIsSeparator) itemsControl.Items.RemoveAt(itemIndex - 1);
				else if (nextIsSeparator) itemsControl.Items.RemoveAt(itemIndex);
			}

			// The registry is updated after the menu.
			RemoveFilePathFromList(entry.FilePath);
		}
	}
}
