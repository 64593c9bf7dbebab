/*
 * Supplies the options panel's data: the language list, the app version, fixed panel dimensions,
 * the chosen language and the site and help links. A chosen language is held only in memory until
 * Save writes it to Config and raises Config.Instance.HasChanged, which MainWindow.CloseOptionForm
 * checks to show the language-change confirmation and then clears.
 */
using Sytemex.Converter.UI.Model;
using System;
using System.Collections.ObjectModel;

namespace Sytemex.Converter.UI.ViewModel
{
    internal class OptionsFormVM : ViewModelBase
    {
        public static ReadOnlyCollection<LanguageTemplate> LanguagesList
        {
            get
            {
                return Languages.LanguagesList;
            }
        }

        public static string AppVersion
        {
            get
            { return AppVM.AppVersion.ToString(); }
        }
        int _height = 315;
        public int FormHeight
        {
            get { return _height; }
        }

        public System.Windows.Rect FormClipRectangle
        {
            get
            {
                // The clip is 455 wide and as tall as FormHeight, so Rect(0, 0, 455, 315) with the
                // current height.
                return new System.Windows.Rect(0, 0, 455, FormHeight);
            }
        }

        private LanguageTemplate _selectedLanguage;
        public LanguageTemplate SelectedLanguage
        {
            get
            {
                // Looked up on the first read from Config's active language, then cached until the
                // setter replaces it.
                if (_selectedLanguage == null)
                    _selectedLanguage = Languages.GetLanguage(Config.Instance.ActiveLanguage);
                return _selectedLanguage;
            }
            set
            {
                if (_selectedLanguage == value)
                    return;
                _selectedLanguage = value;
            }
        }

        internal void Save()
        {
            // Choosing the language that is already active writes nothing and leaves HasChanged
            // untouched, so no confirmation follows.
            if (Config.Instance.ActiveLanguage != _selectedLanguage.ISOCode)
            {
                // change ActiveLanguage
                Config.Instance.ActiveLanguage = _selectedLanguage.ISOCode;
                // HasChanged
                Config.Instance.HasChanged = true;
                // save Config
                Config.Instance.Save();
            }
        }

        internal static void LinkToSiteExecuted(Uri uri)
        {
            Utils.Helpers.StartUri(uri);
        }

        public static string WebSiteLink
        {
            get
            {
                string website = Properties.Resources.Site;
                // In the audio build the whole link is lower-cased before the swap; otherwise it
                // is returned with its case unchanged.
                if (Config.IsAudio)
                    website = website.ToLowerInvariant().Replace("videoconverter", "audioconverter");
                return website;
            }
        }

        public static string HelpLink
        {
            get
            {
                string websiteHelp = Properties.Resources.Help;

                if (Config.IsAudio)
                    websiteHelp = websiteHelp.ToLowerInvariant().Replace("videoconverter", "audioconverter");
                return websiteHelp;
            }
        }
    }
}
