using System.Net.NetworkInformation;

namespace ZenneNo.Shared
{
    public static class UrlHelper
    {
        /// <summary>
        /// True while any network connection other than loopback is up on this machine.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
