using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using SyviZa.Applications;
using SyviZa.Applications.Data;
using ZenneNo.Logger;
using Serilog;
using Application = ZenneNo.Shared.Versions.Application;

namespace ZenneNo
{
    /// <summary>
    /// Static store of the apps the launcher offers, fetched through the applications API with the
    /// launcher's Auth0 client id.
    /// </summary>
    public class ApplicationsHandler
    {
        private static readonly ILogger m_Logger = LauncherLoggerFactory.GetLogger<ApplicationsHandler>();
        private static readonly ApplicationsAPI m_ApplicationsAPI;

        /// <summary>
        /// The latest release of each app, as the last successful LoadApplications found them.
        /// </summary>
        public static List<Application> Applications { get; private set; } = new List<Application>();

        /// <summary>
        /// If the configured URL is not an absolute URI, m_ApplicationsAPI stays null and
        /// LoadApplications fails.
        /// </summary>
        static ApplicationsHandler()
        {
            string publicAPIUrl = ConfigurationManager.AppSettings["EdifyPublicAPIURL"];

            if (Uri.IsWellFormedUriString(publicAPIUrl, UriKind.Absolute))
            {
                m_ApplicationsAPI = new ApplicationsAPI(publicAPIUrl);
            }
            else
            {
                m_Logger.Error("ApplicationsHandler - PublicAPI URL is invalid");
            }
        }

        /// <summary>
        /// Fetches the apps; on failure the previous list stays and false is returned.
        /// </summary>
        public static bool LoadApplications()
        {
            try
            {
                GetApplicationsQueries queries = new GetApplicationsQueries { SortBy = "ascending" };
                GetApplicationsResponse response = m_ApplicationsAPI.GetApplications(queries, ConfigurationManager.AppSettings["Auth0ClientID"]);

                if (!response.Success || response.Data == null)
                {
                    m_Logger.Error($"{nameof(LoadApplications)} - Error getting applications : {response.Message}");
                    return false;
                }

                Applications = response.Data.Where(app => app.HasValue && app.Value.IsLatest).Select(app => new Application
                {
                    Id = app.Value.AppId.ToString(),
                    IsLatest = app.Value.IsLatest,
                    IsArchived = app.Value.IsArchived,
                    AppDisplayName = app.Value.AppDisplayName,
                    Strapline = app.Value.Strapline,
                    Description = app.Value.Description,
                    Synopsis = app.Value.Synopsis ?? "",
                    Benefits = app.Value.Benefits ?? "",
                    Acknowledgements = app.Value.Acknowledgements ?? "",
                    SpotlightDescription = app.Value.SpotlightDescription ?? "",
                    AppCreatedOnUTC = app.Value.AppCreatedOnUTC,
                    SortPriority = app.Value.SortPriority,
                    ReleaseVersion = app.Value.ReleaseVersion,
                    ReleaseType = app.Value.ReleaseType,
                    ReleasedOnUTC = app.Value.ReleasedOnUTC,
                    DownloadURL = app.Value.DownloadURL
                }).ToList();

                return true;
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(LoadApplications)} - Error getting applications : {e}");
                return false;
            }
        }
    }
}
