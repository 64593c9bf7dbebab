using System.Windows.Media.Imaging;
using Sytemex.Converter.Conversion;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// A selectable device profile; its values drive the output of a conversion.
    /// </summary>
    public abstract class DeviceItemBase
    {
        protected DeviceItemInfo _deviceItemInfo;
        protected Device _parentDevice;
        protected BitmapImage _itemImage;

        protected DeviceItemBase()
        {
            SelectedQuality = (int)ConversionQuality.FilesizeNormal;
        }

        public Device ParentDevice
        {
            get { return _parentDevice; }
        }

        public string Name { get; set; }
        public string Size { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string VideoFormat { get; set; }
        public string AudioFormat { get; set; }
        public string FileExtension { get; set; }
        public int AudioBitrate { get; set; }
        public int VideoBitrate { get; set; }
        public string VideoCodec { get; set; }
        public string AudioCodec { get; set; }
        public int FrameRate { get; set; }
        public bool HasSound { get; set; }
        public int SampleRate { get; set; }
        public int AudioChannels { get; set; }
        /// <summary>
        /// A ConversionQuality value; Initialize applies it to the bitrates.
        /// </summary>
        public int SelectedQuality { get; set; }

        public abstract void Initialize();

        public abstract void GetImage();

        /// <summary>
        /// The raw value of a setting, or null when the item or the setting is missing.
        /// </summary>
        public string GetSettingItem(string settingName)
        {
            if (_deviceItemInfo == null)
                return null;
            DeviceSetting setting = _deviceItemInfo.GetSettings(settingName);
            return setting == null ? null : setting.Value;
        }

        public string GetSettingItemOrNotAvailable(string settingName)
        {
            string value = GetSettingItem(settingName);
            return string.IsNullOrEmpty(value) ? "N/A" : value;
        }
    }
}
