/*
 * Supplies translated text to WPF bindings. LocalisationManager is a single instance, created on
 * first access, that loads the bundled en-GB JSON file and then the per-language file through
 * LocalisationController. It raises LanguageChanged after each successful load. TranslationData
 * listens for that event through LanguageChangedEventManager and raises PropertyChanged for Value,
 * so a Binding from BindTranslation reads the text again. InitialiseAsync must finish before
 * Translate returns real values.
 */
using Edify.Localisation;
using Serilog;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace ZenneNo.Localisation
{
    public class TranslationData : IWeakEventListener, INotifyPropertyChanged
    {
        private string m_Key;
        private string[] m_Args;

        /// <summary>
        /// True only for a non-null, non-empty array. Otherwise Value returns the raw translation,
        /// and its braces are never read as format placeholders.
        /// </summary>
        private bool m_HasArgs => m_Args != null && m_Args.Length != 0;

        public TranslationData(string key)
        {
            m_Key = key;
            // Merely constructing an instance also creates the manager singleton if it does not
            // exist yet.
            LanguageChangedEventManager.AddListener(LocalisationManager.Instance, this);
        }

        public TranslationData(string key, params string[] args)
        {
            m_Key = key;
            m_Args = args;
            LanguageChangedEventManager.AddListener(LocalisationManager.Instance, this);
        }

        /// <summary>
        /// Unregisters only when the garbage collector finalises this object.
        /// </summary>
        ~TranslationData()
        {
            LanguageChangedEventManager.RemoveListener(LocalisationManager.Instance, this);
        }

        public string Value
        {
            get
            {
                // The marker strings Translate returns for a missing key or an uninitialised
                // manager also go through the formatting below.
                string value = LocalisationManager.Instance.Translate(m_Key);

                if (m_HasArgs)
                {
                    // For example, "Total {0}" with args ["5"] gives "Total 5". A translation with
                    // more placeholders than args makes string.Format throw FormatException.
                    value = string.Format(value, m_Args);
                }

                return value;
            }
        }

        public string[] Args
        {
            get { return m_Args; }
            // Raises the change for Value rather than Args, because bound targets display the
            // formatted Value.
            set
            {
                m_Args = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Handles only notifications from LanguageChangedEventManager and reports all others as
        /// unhandled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(LanguageChangedEventManager))
            {
                OnPropertyChanged();
                return true;
            }
            return false;
        }

        public void OnPropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class LocalisationManager
    {
        #region Sigleton

        public event EventHandler LanguageChanged;

        /// <summary>
        /// Stays false if InitialiseAsync throws, so Translate keeps returning the placeholder
        /// message.
        /// </summary>
        private bool m_SettingsInitialized = false;

        private LocalisationController m_Controller;

        private string m_CurrentLanguage;

        private readonly ILogger m_Logger = ZenneNo.Logger.LauncherLoggerFactory.GetLogger<LocalisationManager>();
       
        private static LocalisationManager m_localisationManager;
        public static LocalisationManager Instance
        {
            get
            {
                if (m_localisationManager == null) m_localisationManager = new LocalisationManager();
                return m_localisationManager;
            }
        }
        #endregion

        public async Task InitialiseAsync()
        {
            try
            {
                // A new controller is built on each call, replacing any previously loaded data.
                m_Controller = new LocalisationController();

                //Default local file
                string localisationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localisation", "localisation-en-GB.json");

                m_Controller.DeserialiseJsonFile(localisationFile);

                // SetLanguage catches its own failures, so initialisation still completes when the
                // en-GB download fails.
                await SetLanguage("en-GB");

                m_SettingsInitialized = true;
                // Raised again because Translate only returns real values once the flag above is
                // set. Listeners refreshed inside SetLanguage received the placeholder text.
                OnLanguageChanged();
                m_Logger.Information($"InitialiseAsync - LocalisationManager initialized!");
            }
            catch (Exception ex)
            {
                m_Logger.Error($"{nameof(InitialiseAsync)} - Error initialising localisation manager : {ex}");
            }

        }

        public async Task SetLanguage(string countryCode)
        {
            try
            {
                // if the current language is the same as the requested then return
                if (countryCode == m_CurrentLanguage)
                {
                    return;
                }

                // This is set before the download is awaited, so a second request for the same
                // code made during the download returns early. A failed download clears it again.
                m_CurrentLanguage = countryCode;

                m_Logger.Information($"SetLanguage - Downloading localisation file {countryCode}...");

                // LanguageChanged is raised only after this await completes without an exception.
                await m_Controller.DownloadAndDeserialise($"localisation-{countryCode}.json");

                m_Logger.Information($"SetLanguage - Localisation file {countryCode} downloaded!");

                OnLanguageChanged();

                m_Logger.Information($"SetLanguage - Language set to {countryCode}");
            }
            catch (Exception ex)
            {
                m_Logger.Error($"{nameof(SetLanguage)} - Error setting language {countryCode} : {ex}");
                // Clearing the code lets a later request for the same language retry instead of
                // returning early.
                m_CurrentLanguage = null;
            }
        }

        public string Translate(string key)
        {
            if (!m_SettingsInitialized)
            {
                m_Logger.Error($"Translate - Localisation Manager isn't initialized!");
                return "Initialise LocalisationManager";
            }

            // A null entry means the key is absent from the loaded data. The lookup is then
            // repeated below to read its value.
            if (m_Controller.ReturnLocalisationValues(key) == null)
            {
                return "TRANSLATION_NOT_FOUND";
            }

            return m_Controller.ReturnLocalisationValues(key).value;
        }

        public Binding BindTranslation(string key, params string[] args)
        {
            // Each call creates a new TranslationData, and each one registers its own listener.
            var translationData = new TranslationData(key, args);
            return new Binding(nameof(TranslationData.Value))
            {
                Source = translationData,
            };
        }

        /// <summary>
        /// Lets a caller keep the TranslationData and change its Args later, which updates the
        /// bound text.
        /// </summary>
        public Binding BindTranslation(TranslationData translationData)
        {
            return new Binding(nameof(TranslationData.Value))
            {
                Source = translationData
            };
        }

        private void DeleteLocalisationFile(string countryCode)
        {
            m_Controller.DeleteFile($"localisation-{countryCode}.json");
            m_Logger.Information($"DeleteLocalisationFile - Localisation file of {countryCode} removed!");
        }

        /// <summary>
        /// Invokes subscribers synchronously on the calling thread. It only logs a warning when
        /// there are none.
        /// </summary>
        private void OnLanguageChanged()
        {
            if (LanguageChanged != null)
            {
                LanguageChanged(this, EventArgs.Empty);
                m_Logger.Information($"{nameof(OnLanguageChanged)} - OnLanguageChanged event invoked");
            }
            else
            {
                m_Logger.Warning($"{nameof(OnLanguageChanged)} - OnLanguageChanged event is null!");
            }
        }
    }
}
