/*
 * Models one device or format button and its items, each wrapped in a DeviceItemNormal that refers
 * back to the device. Pressing the button asks DeviceManager to release the others, picks the
 * first item if none was chosen, and makes the chosen item the manager's target. Changing the
 * chosen item applies the expander's settings to it and, while the button is pressed, also updates
 * the manager. The expander is refreshed on every change of the pressed state.
 */
using System.Collections.ObjectModel;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// A device or format button with its items; pressing it leaves it the only pressed one and
    /// selects its chosen item.
    /// </summary>
    public class Device : ViewModelBase
    {
        private readonly DeviceInfo _deviceInfo;
        private readonly ObservableCollection<DeviceItemBase> _items = new ObservableCollection<DeviceItemBase>();
        private bool _isPressedButton;
        private DeviceItemBase _selectedItem;

        /// <summary>
        /// For the expander rows, which are no buttons.
        /// </summary>
        protected Device()
        {
        }

        public Device(DeviceInfo deviceInfo) : this(deviceInfo, false)
        {
        }

        public Device(DeviceInfo deviceInfo, bool isFormat)
        {
            _deviceInfo = deviceInfo;
            IsFormat = isFormat;
            // A device without an item list gets an empty collection, not null.
            if (deviceInfo.DeviceItems != null)
                foreach (DeviceItemInfo itemInfo in deviceInfo.DeviceItems)
                    _items.Add(new DeviceItemNormal(itemInfo, this));
        }

        protected DeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
        }

        public string Name
        {
            get { return _deviceInfo == null ? null : _deviceInfo.DeviceName; }
        }

        public bool IsFormat { get; private set; }

        public string DeviceFolder
        {
            get { return _deviceInfo == null ? null : _deviceInfo.DeviceFolder; }
        }

        public virtual string ButtonImage
        {
            get
            {
                if (_deviceInfo == null) return null;
                // A pressed button without its own pressed image keeps the normal one.
                return _isPressedButton && _deviceInfo.PathButtonImagePressed != null
                           ? _deviceInfo.PathButtonImagePressed
                           : _deviceInfo.PathButtonImageNormal;
            }
        }

        public int Index { get; set; }

        public DeviceExpander Expander { get; set; }

        public ObservableCollection<DeviceItemBase> Items
        {
            get { return _items; }
        }

        public bool IsPressedButton
        {
            get { return _isPressedButton; }
            set
            {
                // Setting the same value returns early, so the manager calls and notifications are
                // not repeated.
                if (_isPressedButton == value)
                    return;
                _isPressedButton = value;
                if (value)
                {
                    DeviceManager.Instance.DeactiveAllDeviceButOne(this);
                    // Example: the first press of a device with three items and none chosen
                    // selects item 0 through SelectedItem. Because the flag is already true there,
                    // that setter also applies the expander settings and sets the manager's
                    // target.
                    if (_selectedItem == null && _items.Count > 0)
                        SelectedItem = _items[0];
                    else
                    {
                        // The expander's quality and settings may have changed for another device.
                        if (_selectedItem != null && Expander != null)
                            Expander.ApplySettings(_selectedItem);
                        // This is also set when _selectedItem is null, so pressing a device with
                        // no items clears the manager's target.
                        DeviceManager.Instance.SelectedDeviceItem = _selectedItem;
                    }
                }
                // This runs on release as well as on press, so the item highlights follow either
                // change.
                DeviceManager.Instance.RefreshIsSelectedDeviceItem();
                if (Expander != null)
                    Expander.RefreshSelectedDevice();
                OnPropertyChanged("IsPressedButton");
                OnPropertyChanged("ButtonImage");
            }
        }

        /// <summary>
        /// The chosen item gets the expander's quality and settings and becomes the selected
        /// target while this button is pressed.
        /// </summary>
        public DeviceItemBase SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Reassigning the same item returns early and does not apply the settings again.
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                if (value != null && Expander != null)
                    Expander.ApplySettings(value);
                // A device that is not pressed only remembers its choice; the target follows when
                // its button is pressed.
                if (_isPressedButton)
                    DeviceManager.Instance.SelectedDeviceItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }
    }
}
