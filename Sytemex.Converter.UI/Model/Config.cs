/*
 * Keeps the settings as one lazily created instance, read from an XML file by
 * DataContractSerializer on first access. A missing or unreadable file gives defaults. Save writes
 * the same instance back and logs a failure instead of throwing. The audio flag is read once from
 * the app settings into a static field and is never written to the user file.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// The user's settings, kept in a file in the user's application data folder; the mode
    /// (audio or video) comes from the program's .config.
    /// </summary>
    [DataContract]
    public class Config
    {
        private static readonly string _userFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine("Sytemex", "Converter"));
        /// <summary>
        /// Static initializers run in textual order, so this must stay below _userFolder, which it
        /// combines.
        /// </summary>
        private static readonly string _configFile = Path.Combine(_userFolder, "Config.xml");
        private static readonly bool _isAudio = ReadIsAudio();
        private static Config _instance;

        /// <summary>
        /// DataContractSerializer builds objects without running constructors, so this default
        /// applies only to the new Config from Load, not to a file that was read.
        /// </summary>
        private Config()
        {
            CheckUpdates = true;
        }

        public static Config Instance
        {
            get
            {
                if (_instance == null)
                    _instance = Load();
                return _instance;
            }
        }

        public static bool IsAudio
        {
            get { return _isAudio; }
        }

        public static string SkinsFolder
        {
            get { return Path.Combine(_userFolder, "Skins"); }
        }

        [DataMember]
        public string ActiveLanguage { get; set; }

        [DataMember]
        public string CurrentSkinFileName { get; set; }

        [DataMember]
        public bool CheckUpdates { get; set; }

        [DataMember]
        public DateTime LastCheckDateAndTime { get; set; }

        /// <summary>Set when the language was changed in this run; not saved.</summary>
        public bool HasChanged { get; set; }

        public void Save()
        {
            try
            {
                // CreateDirectory does nothing when the folder exists, so the first save also
                // creates it; File.Create overwrites the previous file.
                Directory.CreateDirectory(_userFolder);
                using (FileStream stream = File.Create(_configFile))
                    new DataContractSerializer(typeof(Config)).WriteObject(stream, this);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("Config.Save()", "Error while saving settings", ex);
            }
        }

        private static Config Load()
        {
            try
            {
                if (File.Exists(_configFile))
                    using (FileStream stream = File.OpenRead(_configFile))
                        return (Config)new DataContractSerializer(typeof(Config)).ReadObject(stream);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("Config.Load()", "Error while reading settings, defaults are used", ex);
            }
            return new Config();
        }

        private static bool ReadIsAudio()
        {
            bool isAudio;
            // A missing or unparsable IsAudio setting gives false, so video mode is the default.
            return bool.TryParse(ConfigurationManager.AppSettings["IsAudio"], out isAudio) && isAudio;
        }
    }
}
