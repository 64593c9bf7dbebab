/*
 * Builds a device output profile from the settings of one DeviceItemInfo. The constructor stores
 * the info and parent device, loads the item image path through DeviceManager, and then calls
 * Initialize. Initialize copies the name, size, dimensions, formats, extension and
 * quality-dependent bitrates into the base properties. Each bitrate setting is parsed once and
 * cached in a nullable field, so later changes to that setting are not read again. Missing or
 * unparsable numbers become 0. The button image is built only when GetImage is called, from the
 * item's image file or, when that file is absent, a bundled icon.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using Sytemex.Converter.UI.Utils;
using System.Windows;

namespace Sytemex.Converter.UI.Model
{
    public class DeviceItemNormal : DeviceItemBase
    {
        /// <summary>
        /// Used by GetFileExtension whenever the FileExtention setting is missing or empty.
        /// </summary>
        internal static readonly string FileExtDefault = ".ipod";

        /// <summary>
        /// Caches for the six bitrate getters: null means not yet read. Once set, a value stays for
        /// the life of the object, even a 0 from a missing setting.
        /// </summary>
        private int? _itemAudioBitrateHigh = null;
        private int? _itemAudioBitrateNormal = null;
        private int? _itemAudioBitrateLow = null;
        private int? _itemVideoBitrateHigh = null;
        private int? _itemVideoBitrateNormal = null;
        private int? _itemVideoBitrateLow = null;

        /// <summary>
        /// No info or parent is stored here and Initialize is not called.
        /// </summary>
        public DeviceItemNormal() : base()
        {
        }

        public DeviceItemNormal(DeviceItemInfo deviceItemInfo, Device parentDevice) : base()
        {
            _deviceItemInfo = deviceItemInfo;
            _parentDevice = parentDevice;
            // Loads PathItemImage on the info, which SetButtonImage reads later when GetImage is
            // called.
            DeviceManager.LoadDeviceItemImagePath(this, deviceItemInfo);
            Initialize();
        }

        #region Private definitions

        private string GetName()
        {
            if (_deviceItemInfo == null)
                return "Item name N/A";
            return _deviceItemInfo.DeviceItemName;
        }

        private string GetSize()
        {
            return GetSettingItemOrNotAvailable("Size");
        }

        private int GetHeight()
        {
            // A missing, empty or non-numeric value yields 0; for example "480" gives 480, while
            // "480px" gives 0.
            string heightStr = GetSettingItem("SizeHeight");
            if (String.IsNullOrEmpty(heightStr))
                return 0;
            else
            {
                int iValue;
                if (Int32.TryParse(heightStr, out iValue))
                    return iValue;
                else
                    return 0;
            }
        }

        private int GetWidth()
        {
            string widthStr = GetSettingItem("SizeWidth");
            if (String.IsNullOrEmpty(widthStr))
                return 0;
            else
            {
                int iValue;
                if (Int32.TryParse(widthStr, out iValue))
                    return iValue;
                else
                    return 0;
            }
        }

        private string GetVideoFormat()
        {
            return GetSettingItemOrNotAvailable("Video");
        }

        private string GetFileExtension()
        {
            // Reads the key spelled FileExtention; an empty or missing value falls back to .ipod.
            string ext = GetSettingItem("FileExtention");
            if (String.IsNullOrEmpty(ext))
                return FileExtDefault;
            else
                return ext;
        }

        private string GetAudioFormat()
        {
            return GetSettingItemOrNotAvailable("Audio");
        }

        private int GetAudioBitrate()
        {
            // FilesizeHigher picks the low bitrate and FilesizeNormal the normal one. Every other
            // value, including an unknown number, picks the high bitrate.
            if (SelectedQuality == (int)Conversion.ConversionQuality.FilesizeHigher)
                return AudioBitrateLow;
            else if (SelectedQuality == (int)Conversion.ConversionQuality.FilesizeNormal)
                return AudioBitrateNormal;
            else
                return AudioBitrateHigh;
        }

        private int GetVideoBitrate()
        {
            if (SelectedQuality == (int)Conversion.ConversionQuality.FilesizeHigher)
                return VideoBitrateLow;
            else if (SelectedQuality == (int)Conversion.ConversionQuality.FilesizeNormal)
                return VideoBitrateNormal;
            else
                return VideoBitrateHigh;
        }

        public int AudioBitrateHigh
        {
            get
            {
                // Reads the setting on first access only; later calls return the cached value.
                if (!_itemAudioBitrateHigh.HasValue)
                    _itemAudioBitrateHigh = GetFromSettingBitrate("AudioBitratesHigh");

                return _itemAudioBitrateHigh.Value;
            }
        }

        public int AudioBitrateNormal
        {
            get
            {
                if (!_itemAudioBitrateNormal.HasValue)
                    _itemAudioBitrateNormal = GetFromSettingBitrate("AudioBitratesNormal");

                return _itemAudioBitrateNormal.Value;
            }
        }

        public int AudioBitrateLow
        {
            get
            {
                if (!_itemAudioBitrateLow.HasValue)
                    _itemAudioBitrateLow = GetFromSettingBitrate("AudioBitratesLow");

                return _itemAudioBitrateLow.Value;
            }
        }

        public int VideoBitrateHigh
        {
            get
            {
                if (!_itemVideoBitrateHigh.HasValue)
                    _itemVideoBitrateHigh = GetFromSettingBitrate("VideoBitratesHigh");

                return _itemVideoBitrateHigh.Value;
            }
        }

        public int VideoBitrateNormal
        {
            get
            {
                if (!_itemVideoBitrateNormal.HasValue)
                    _itemVideoBitrateNormal = GetFromSettingBitrate("VideoBitratesNormal");

                return _itemVideoBitrateNormal.Value;
            }
        }

        public int VideoBitrateLow
        {
            get
            {
                if (!_itemVideoBitrateLow.HasValue)
                    _itemVideoBitrateLow = GetFromSettingBitrate("VideoBitratesLow");

                return _itemVideoBitrateLow.Value;
            }
        }

        /// <summary>
        /// Returns 0 when there is no info, no such setting, or an empty value. Otherwise the text
        /// is parsed with invariant culture: "128000" gives 128000, while "128k" or "9999999999"
        /// throws, is logged, and gives 0.
        /// </summary>
        private int GetFromSettingBitrate(string settingName)
        {
            if (_deviceItemInfo == null)
                return 0;

            DeviceSetting setting = _deviceItemInfo.GetSettings(settingName);
            if (setting == null)
                return 0;

            try
            {
                string stringValue = setting.Value;

                if (String.IsNullOrEmpty(stringValue))
                    return 0;
                else
                    return Convert.ToInt32(stringValue, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // The message includes Name, which Initialize sets before any bitrate is read.
                Logger.Instance.WriteError("DeviceItem.GetFromSettingBitrate()", string.Format(CultureInfo.InvariantCulture, "Error while getting value for parameter '{0}' of device '{1}'", settingName, Name), ex);
                return 0;
            }
        }

        #endregion

        #region public override methods
        public override string ToString()
        {
            // For example, a Name of "Phone" and a Size of "640x480" give "Phone (640x480)".
            return this.Name + " (" + this.Size + ")";
        }
        public override void Initialize()
        {
            // Name is assigned first so that errors logged while reading bitrates below can
            // include it.
            this.Name = GetName();
            this.Size = GetSize();
            this.Width = GetWidth();
            this.Height = GetHeight();
            this.VideoFormat = GetVideoFormat();
            this.AudioFormat = GetAudioFormat();
            this.FileExtension = GetFileExtension();
            // Both bitrates use the SelectedQuality current at this call; a later quality change
            // is not reflected here unless Initialize runs again.
            this.AudioBitrate = GetAudioBitrate();
            this.VideoBitrate = GetVideoBitrate();

            // These values are fixed regardless of the device settings, unlike the values read
            // above.
            this.VideoCodec = String.Empty;
            this.AudioCodec = String.Empty;

            this.FrameRate = -1;
            this.HasSound = true;
            this.SampleRate = -1;
            this.AudioChannels = -1;
        }

        public override void GetImage()
        {
            SetButtonImage();
        }
        #endregion

        private void SetButtonImage()
        {
            if (_deviceItemInfo == null)
                _itemImage = new BitmapImage();
            Uri uri = null;
            // A configured image path is used only when that file exists. With no info, no path or
            // a missing file, the relative bundled icon is used instead.
            if (_deviceItemInfo != null && !string.IsNullOrEmpty(_deviceItemInfo.PathItemImage))
            {
                if (File.Exists(_deviceItemInfo.PathItemImage))
                    uri = new Uri(_deviceItemInfo.PathItemImage, UriKind.Absolute);
            }
            if (uri == null)
                uri = new Uri("../Resources/Images/ico_iphone4.png", UriKind.Relative);
            _itemImage = new BitmapImage();
            // The UriSource is set between BeginInit and EndInit, so the image is loaded from it
            // at EndInit.
            _itemImage.BeginInit();
            _itemImage.UriSource = uri;
            _itemImage.EndInit();
        }

    }
}
