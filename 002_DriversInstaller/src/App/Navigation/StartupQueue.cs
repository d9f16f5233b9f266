/*
 * Keeps launch items in insertion order and, on flush, passes each item's context in one object
 * collection to the destination list as user tasks.
 */
using System.Collections.Generic;

namespace App.Navigation
{
internal sealed class StartupQueue
{
	private List<ILibraryLaunchItem> items = new List<ILibraryLaunchItem>();

	public void Enqueue(ILibraryLaunchItem item)
	{
		items.Add(item);
	}

	public void RemoveMatching(ILibraryLaunchItem item)
	{
		// Matches on Path and Arguments rather than reference, and removes only the first match.
		ILibraryLaunchItem match = items.Find((ILibraryLaunchItem candidate) => candidate.Path == item.Path && candidate.Arguments == item.Arguments);
		if (match != null)
		{
			items.Remove(match);
		}
	}

	internal void FlushTo(ICustomDestinationList sink)
	{
		// An empty queue adds nothing to the sink.
		if (items.Count == 0)
		{
			return;
		}
		IObjectCollection content = (IObjectCollection)new CEnumerableObjectCollection();
		foreach (ILibraryLaunchItem item in items)
		{
			content.AddObject(item.GetContext());
		}
		sink.AddUserTasks((IObjectArray)content);
	}

	public IEnumerable<ILibraryLaunchItem> Items => items;

	public void Clear()
	{
		items.Clear();
	}
}
}
