/*
 * Registers an attached property named Tag that any dependency object can carry, read with GetTag
 * and written with SetTag.
 */
using System.Windows;

namespace ZenneNo
{
	public static class TagHelper
	{
		/// <summary>
		/// The default value is null, so GetTag returns null on any object that SetTag has not been
		/// called on.
		/// </summary>
		public static readonly DependencyProperty TagProperty = DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(TagHelper), new FrameworkPropertyMetadata(null));
		public static object GetTag (DependencyObject dependencyObject)
		{
			return dependencyObject.GetValue(TagProperty);
		}

		public static void SetTag (DependencyObject dependencyObject, object value)
		{
			dependencyObject.SetValue(TagProperty, value);
		}
	}
}
