using System.Diagnostics;

namespace ZenneNo
{
	public static class UrlHelper
	{
		public static void LaunchWebsite(string url)
		{
			// url is appended as a relative path; a leading slash would give a double slash.
			Process.Start("http://www.vendor.example/" + url);
		}

		public static void LaunchUrl(string url)
		{
			// Opened with whatever the shell associates with the string.
			Process.Start(url);
		}
	}
}
