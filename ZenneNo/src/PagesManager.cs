/*
 * Tracks which page is open and the one before it, as a lazily created singleton that raises
 * OnChangePage with the new and the previous page on each change. Only one step of history is
 * kept.
 */
using System;
using System.Windows;
using Edify.Localisation;
using ZenneNo.Logger;
using Serilog;

namespace ZenneNo
{
    public class PagesManager
    {
        /// <summary>
        /// Created on first access to Instance; the public constructor can also build separate
        /// instances with their own logger.
        /// </summary>
        private static PagesManager ms_Instance = null;

        /// <summary>
        /// Both pages start as None until the first ChangePage call.
        /// </summary>
        private PageType m_CurrentPage = PageType.None;
        private PageType m_PreviousPage = PageType.None;
        private readonly ILogger m_Logger = null;

        #region Properties
        public static PagesManager Instance
        {
            get
            {
                if(ms_Instance == null)
                {
                    ms_Instance = new PagesManager();
                }

                return ms_Instance;
            }
        }

        public PageType CurrentPage { get => m_CurrentPage; }
        public PageType PreviousPage { get => m_PreviousPage; }
        #endregion

        public PagesManager(ILogger logger = null)
        {
            m_Logger = logger ?? LauncherLoggerFactory.GetLogger<PagesManager>();
        }

        /// <summary>
        /// Handlers receive the page now shown first and the page just left second.
        /// </summary>
        public event Action<PageType, PageType> OnChangePage;

        /// <summary>
        /// Navigating to the page already open still records it as previous and raises the event.
        /// </summary>
        public void ChangePage(PageType pageOpened)
        {
            m_PreviousPage = m_CurrentPage;
            m_CurrentPage = pageOpened;

            m_Logger.Information(string.Format("{0} - {1} => {2}", nameof(ChangePage), m_PreviousPage, m_CurrentPage));

            OnChangePage?.Invoke(pageOpened, m_PreviousPage);
        }

        /// <summary>
        /// Swaps current and previous, so calling it twice returns to where it started: after Home
        /// then Settings, one call gives current Home and previous Settings.
        /// </summary>
        public void GoPrevious()
        {
            PageType temp = m_CurrentPage;
            m_CurrentPage = m_PreviousPage;
            m_PreviousPage = temp;

            m_Logger.Information(string.Format("{0} - {1} => {2}", nameof(GoPrevious), m_PreviousPage, m_CurrentPage));

            OnChangePage?.Invoke(m_CurrentPage, m_PreviousPage);
        }
    }
}
