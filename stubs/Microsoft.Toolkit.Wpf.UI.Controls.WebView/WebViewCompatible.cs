// Stand-in for WebViewCompatible of the package Microsoft.Toolkit.Wpf.UI.Controls.WebView, which no
// registry here serves. It holds only what the launcher calls and shows the pages in WPF's own
// System.Windows.Controls.WebBrowser.
using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Toolkit.Wpf.UI.Controls
{
    /// <summary>
    /// The address of a page that is about to load.
    /// </summary>
    public class WebViewNavigationStartingEventArgs : EventArgs
    {
        public WebViewNavigationStartingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    /// <summary>
    /// A web page view that can be a window's content.
    /// </summary>
    public class WebViewCompatible : ContentControl, IDisposable
    {
        private readonly WebBrowser m_Browser = new WebBrowser();

        public WebViewCompatible()
        {
            Content = m_Browser;
            m_Browser.Navigating += Browser_Navigating;
        }

        /// <summary>
        /// Raised before each page loads, redirects included.
        /// </summary>
        public event EventHandler<WebViewNavigationStartingEventArgs> NavigationStarting;

        public void Navigate(string source)
        {
            m_Browser.Navigate(new Uri(source));
        }

        public void Dispose()
        {
            m_Browser.Navigating -= Browser_Navigating;
            m_Browser.Dispose();
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            NavigationStarting?.Invoke(this, new WebViewNavigationStartingEventArgs(e.Uri));
        }
    }
}
