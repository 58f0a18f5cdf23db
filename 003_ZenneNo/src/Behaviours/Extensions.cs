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
	}
}
