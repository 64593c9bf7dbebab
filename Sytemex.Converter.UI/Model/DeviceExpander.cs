using System.Collections.ObjectModel;
using System.Linq;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// The row under a group of up to six devices; it opens with the items of the pressed one.
    /// </summary>
    public class DeviceExpander : Device
    {
        private readonly ObservableCollection<Device> _devices = new ObservableCollection<Device>();
        private int _selectedQuality = (int)Conversion.ConversionQuality.FilesizeNormal;

        public ObservableCollection<Device> Devices
        {
            get { return _devices; }
        }

        public Device SelectedDevice
        {
            get { return _devices.FirstOrDefault(x => x.IsPressedButton); }
        }

        public bool IsExpanded
        {
            get { return SelectedDevice != null; }
        }

        /// <summary>
        /// A ConversionQuality value, applied to the chosen item at once.
        /// </summary>
        public int SelectedQuality
        {
            get { return _selectedQuality; }
            set
            {
                if (_selectedQuality == value)
                    return;
                _selectedQuality = value;
                ApplySettingsToSelectedItem();
                OnPropertyChanged("SelectedQuality");
            }
        }

        internal void RefreshSelectedDevice()
        {
            OnPropertyChanged("SelectedDevice");
            OnPropertyChanged("IsExpanded");
        }

        protected void ApplySettingsToSelectedItem()
        {
            Device device = SelectedDevice;
            if (device != null && device.SelectedItem != null)
                ApplySettings(device.SelectedItem);
        }

        /// <summary>
        /// Initialize recomputes the item's values from its settings with the quality.
        /// </summary>
        internal virtual void ApplySettings(DeviceItemBase item)
        {
            item.SelectedQuality = _selectedQuality;
            item.Initialize();
        }
    }
}
