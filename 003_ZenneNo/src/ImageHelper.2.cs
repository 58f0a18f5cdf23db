using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace ZenneNo
{
	public static class ImageHelper
	{
		public static BitmapImage LoadBitmap (string filename, Assembly assembly = null)
		{
			if (assembly == null) { assembly = Assembly.GetCallingAssembly(); }
			// A leading slash would otherwise double the one after "component".
			if (filename[0] == '/') { filename = filename.Substring(1); }
			string name = assembly.GetName().Name;
			return new BitmapImage(new Uri("pack://application:,,,/" + name + ";component/" + filename, UriKind.Absolute));
		}

	}

}
