/*
 * Extension methods that filter, order and count live sources by their parent and child links.
 * Filtering drops children whose parent is not in the same sequence. Ordering uses a string key so
 * a parent and its children sort together: a child's key starts with its parent's key, followed by
 * a zero-padded position among siblings.
 */
using cymeRo.Communication.Realtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal static class SourceInfoExtensions
{
	public static IEnumerable<LiveSourceInfo> FilterRootSources(this IEnumerable<LiveSourceInfo> sources)
	{
		// For each child the whole sequence is scanned again to find its parent.
		return sources.Where(source => !source.IsChild || sources.Any(other => other.AdvertisingId == source.ParentAdvertisingId));
	}

	public static IEnumerable<LiveSourceInfo> OrderBySortKey(this IEnumerable<LiveSourceInfo> sources)
	{
		return sources.OrderBy(source => source.ToSortKey());
	}

	private static string ToSortKey(this LiveSourceInfo source)
	{
		if (!source.IsChild)
		{
			if (!source.IsParent)
			{
				// A source that is neither parent nor child sorts by host name.
				return source.HostName;
			}
			return source.AdvertisingId.ToSortKey();
		}
		// Children must have both a parent id and a sibling index, since .Value throws on null.
		return source.ParentAdvertisingId.Value.ToSortKey() + ResourceStrings4.GetString(-194546447) + source.OrderIndexAmongSiblings.Value.ToSortKey();
	}

	private static string ToSortKey(this Guid id)
	{
		return id.ToString(ResourceStrings4.GetString(-194638869), CultureInfo.InvariantCulture);
	}

	private static string ToSortKey(this int index)
	{
		// Padding to three digits makes 7 become "007", so it sorts before 12 as "012".
		return index.ToString(CultureInfo.InvariantCulture).PadLeft(3, '0');
	}

	public static int CountChildren(this IEnumerable<LiveSourceInfo> sources, LiveSourceInfo parent)
	{
		if (!parent.IsParent)
		{
			// Non-parents return zero without scanning the sequence.
			return 0;
		}
		return sources.Count(source => parent.IsParentOf(source));
	}
}
