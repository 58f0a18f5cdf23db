/*
 * Chooses the item template for lessons: an updating Lesson in a FrameworkElement container gets
 * UpdatingDataTemplate. The templates are assigned through the two properties.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ZenneNo.Versions;
using ZenneNo.Utilities;
using System.Threading;
using System.Windows;

namespace ZenneNo
{
	/// <summary>
	/// Idle lessons and non-Lesson items get the default template.
	/// </summary>
	public class LessonDataTemplateSelector : System.Windows.Controls.DataTemplateSelector
	{
		public System.Windows.DataTemplate DefaultDataTemplate { get; set; }
		public System.Windows.DataTemplate UpdatingDataTemplate { get; set; }

		public override System.Windows.DataTemplate SelectTemplate (object item, System.Windows.DependencyObject container)
		{
			if (container is System.Windows.FrameworkElement)
			{
				// The selector runs when the item is templated, not whenever IsUpdating changes,
				// so a later change of the flag shows only once the template is selected again.
				if (item is Lesson lesson && lesson.IsUpdating)
				{
					return UpdatingDataTemplate;
				}
			}

			return DefaultDataTemplate;
		}
	}

}
