/*
 * View model that fills two observable lists, device presets and formats, from DeviceManager when
 * it is constructed. It also exposes a command that asks AppVM to show the collection data form.
 * Items are grouped in runs of up to six. Each item gets its position within its group and a
 * shared expander, and formats use custom-settings expanders. Each expander is inserted into the
 * same list after its group, so the list interleaves items and expander entries.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Sytemex.Converter.UI.Model;

namespace Sytemex.Converter.UI.ViewModel
{
	internal class ConvertParametersWorkFormVM : ViewModelBase
	{
		private ObservableCollection<Device> _devicesCollection = new ObservableCollection<Device>();
		public ObservableCollection<Device> Devices
		{
			get { return _devicesCollection; }
		}

		private ObservableCollection<Device> _formatsCollection = new ObservableCollection<Device>();
		public ObservableCollection<Device> Formats
		{
			get { return _formatsCollection; }
		}

		public ConvertParametersWorkFormVM()
		{
			InitializeDevices();
			InitializeFormats();
		}

		public ICommand CreateCollectionCommand
		{
			get
			{
				return Commands.GetOrCreateCommand(() => CreateCollectionCommand, OpenCollectionDataForm);
			}
		}

		private void InitializeDevices()
		{
			Device[] devices = DeviceManager.Instance.GetAllDevices();
			InitializeCollectionWithDevices(devices, _devicesCollection, false);
		}

		private void InitializeFormats()
		{
			Device[] formats = DeviceManager.Instance.GetAllFormats();
			InitializeCollectionWithDevices(formats, _formatsCollection, true);
		}

		/// <summary>
		/// For 8 devices, items 1–6 get indices 1–6 and expander A is appended after the sixth.
		/// Items 7–8 then get indices 1–2 with expander B, which the final check appends. With
		/// exactly 6 devices, the fresh expander stays empty and is not appended. Null or empty
		/// input leaves the collection unchanged.
		/// </summary>
		private static void InitializeCollectionWithDevices(Device[] devices, ObservableCollection<Device> deviceCollection, bool isFormats)
		{
			if (devices == null || devices.Length == 0)
				return;

			int indexInGroup = 1;
			DeviceExpander insertDeviceExpander = GetExpanderForDevice(isFormats);
			foreach (Device device in devices)
			{
				device.Index = indexInGroup;
				device.Expander = insertDeviceExpander;

				deviceCollection.Add(device);
				device.Expander.Devices.Add(device);

				indexInGroup++;
				if (indexInGroup > 6)
				{
					deviceCollection.Add(insertDeviceExpander);

					insertDeviceExpander = GetExpanderForDevice(isFormats);
					indexInGroup = 1;
				}
			}

			if (insertDeviceExpander.Devices.Count > 0 && !deviceCollection.Contains(insertDeviceExpander))
				deviceCollection.Add(insertDeviceExpander);
		}

		private static DeviceExpander GetExpanderForDevice(bool getCustomSettingsExpander)
		{
			return getCustomSettingsExpander
					   ? new DeviceCustomSettingsExpander()
					   : new DeviceExpander();
		}

		private void OpenCollectionDataForm()
		{
			AppVM.Instance.ShowCollectionDataForm();
		}

	}
}
