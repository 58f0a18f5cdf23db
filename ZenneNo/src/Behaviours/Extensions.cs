using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenneNo.Behaviours
{
	public static class Extensions
	{
		public static DependencyObject GetScrollViewer(this DependencyObject o)
		{
			if (o is ScrollViewer)
			{ return o; }

			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
			{
				var child = VisualTreeHelper.GetChild(o, i).GetScrollViewer();
				if (child != null)
				{
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Sorts the collection in place by its items' own order, raising a move for each item
		/// that changes place.
		/// </summary>
		public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
		{
			var sorted = collection.OrderBy(item => item).ToList();
			for (int i = 0; i < sorted.Count; i++)
			{
				collection.Move(collection.IndexOf(sorted[i]), i);
			}
		}
	}
}
