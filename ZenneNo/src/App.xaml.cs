using System.Windows;
using ZenneNo.Localisation;

namespace ZenneNo
{
    /// <summary>
    /// The launcher's start: the localisation is loaded, then the landing window opens. Windows
    /// end the program themselves through Data.ExitApp.
    /// </summary>
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            await LocalisationManager.Instance.InitialiseAsync();

            Data.OpenLandingWindow(null);
        }
    }
}
