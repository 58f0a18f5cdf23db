/*
 * Builds one Serilog file logger in a static constructor and hands out loggers for each type from
 * it. The log file sits in a fixed folder under the user profile's AppData\LocalLow, which is
 * created if absent. The rolling interval, retained file count and roll-on-size flag come from app
 * settings.
 */
using Serilog;
using Serilog.Core;
using System;
using System.Configuration;
using System.IO;

namespace ZenneNo.Logger
{
	public static class LauncherLoggerFactory
	{
		/// <summary>
		/// Size cap for each log file, in bytes: 1073741824 is 1 GiB.
		/// </summary>
		private const long FILE_SIZE_LIMIT = 1073741824;

		private static readonly LoggerConfiguration m_LoggerConfiguration;
		private static readonly string m_LogPath ;
		private static readonly RollingInterval m_RollingInterval;
		private static readonly int m_RetainedFileCount;
		private static readonly bool m_RollOnFileSize;
		private static readonly Serilog.Core.Logger m_Logger;

		static LauncherLoggerFactory()
		{
			var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "LocalLow", "Northwind Studio", "Launcher");
			if (!Directory.Exists(appDataPath))
				Directory.CreateDirectory(appDataPath);

			m_LogPath = Path.Combine(appDataPath, "log.txt");
			// The setting holds the enum's integer value. A missing or non-numeric setting makes
			// Parse throw, and a throw here fails the type initializer, so every later GetLogger
			// call throws too.
			m_RollingInterval = (RollingInterval)int.Parse(ConfigurationManager.AppSettings["LOG_RollingInterval"]);
			m_RetainedFileCount = int.Parse(ConfigurationManager.AppSettings["LOG_RetainedFileCount"]);
			m_RollOnFileSize = bool.Parse(ConfigurationManager.AppSettings["LOG_RollOnFileSize"]);

			m_LoggerConfiguration = new LoggerConfiguration();
			m_Logger = m_LoggerConfiguration.WriteTo.File(
				path: m_LogPath,
				outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
				fileSizeLimitBytes: FILE_SIZE_LIMIT,
				rollingInterval: m_RollingInterval,
				rollOnFileSizeLimit: m_RollOnFileSize,
				retainedFileCountLimit: m_RetainedFileCount
				).CreateLogger();
		}

		/// <summary>
		/// ForContext&lt;T&gt; tags each event with T as its source context, while all loggers
		/// share the one file sink.
		/// </summary>
		public static ILogger GetLogger<T>() => m_Logger.ForContext<T>();
	}
}
