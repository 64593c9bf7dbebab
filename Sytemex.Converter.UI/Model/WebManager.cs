using System;
using System.Configuration;
using System.IO;
using System.Net;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Update check and download. The update address (appSettings "UpdateAddress") answers in plain text:
    /// the newest version on the first line, the installer's address (absolute or relative) on the second.
    /// </summary>
    public class WebManager
    {
        private readonly string _culture;
        private readonly Version _version;
        private DateTime _lastCheck;
        private Uri _installerAddress;

        public WebManager(string culture, Version version, DateTime lastCheck)
        {
            _culture = culture;
            _version = version;
            _lastCheck = lastCheck;
        }

        public Version NewExeVersion { get; private set; }

        public Exception LastException { get; private set; }

        public string DownloadLocation { get; private set; }

        /// <summary>
        /// Unless forced, asks at most once a day after the last check; a check that got an answer is recorded in Config.
        /// </summary>
        public UpdateCheckStatus CheckUpdates(bool force)
        {
            if (!force && DateTime.Now < _lastCheck.AddDays(1))
                return UpdateCheckStatus.NotChecked;
            try
            {
                Uri address = new Uri(ConfigurationManager.AppSettings["UpdateAddress"]);
                string[] lines;
                using (WebClient client = CreateWebClient())
                    lines = client.DownloadString(address).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                NewExeVersion = new Version(lines[0].Trim());
                _installerAddress = new Uri(address, lines[1].Trim());
                DownloadLocation = Path.Combine(Path.GetTempPath(), Path.GetFileName(_installerAddress.LocalPath));

                _lastCheck = DateTime.Now;
                Config.Instance.LastCheckDateAndTime = _lastCheck;
                Config.Instance.Save();
            }
            catch (Exception ex)
            {
                LastException = ex;
                Logger.Instance.WriteError("WebManager.CheckUpdates()", "Error while checking for updates", ex);
                return UpdateCheckStatus.CheckFailed;
            }
            return NewExeVersion > _version ? UpdateCheckStatus.YourVersionIsOld : UpdateCheckStatus.YourVersionIsLatest;
        }

        /// <summary>
        /// Downloads the installer named by the last check to DownloadLocation.
        /// </summary>
        public bool DownloadNewVersion()
        {
            try
            {
                using (WebClient client = CreateWebClient())
                    client.DownloadFile(_installerAddress, DownloadLocation);
                Logger.Instance.WriteInfo("WebManager.DownloadNewVersion()", "Version " + NewExeVersion + " downloaded to " + DownloadLocation);
                return true;
            }
            catch (Exception ex)
            {
                LastException = ex;
                Logger.Instance.WriteError("WebManager.DownloadNewVersion()", "Error while downloading the new version", ex);
                return false;
            }
        }

        private WebClient CreateWebClient()
        {
            WebClient client = new WebClient();
            // The server may answer with the installer for the user's language.
            client.Headers[HttpRequestHeader.AcceptLanguage] = _culture;
            return client;
        }
    }
}
