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

		public static void LaunchProfilePage()
		{
			LaunchWebsite("profile");
		}

		/// <summary>
		/// Inside namespace ZenneNo this name binds here rather than to ZenneNo.Shared.UrlHelper.
		/// </summary>
		public static bool IsConnectedToInternet()
		{
			return ZenneNo.Shared.UrlHelper.IsConnectedToInternet();
		}

		public static void LaunchUrl(string url)
		{
			// Opened with whatever the shell associates with the string.
			Process.Start(url);
		}
	}
}
