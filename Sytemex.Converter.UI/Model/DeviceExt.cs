namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// A device whose button has one image (button_device.png) for every state.
    /// </summary>
    public class DeviceExt : Device
    {
        public DeviceExt(DeviceInfo deviceInfo) : base(deviceInfo)
        {
        }

        public DeviceExt(DeviceInfo deviceInfo, bool isFormat) : base(deviceInfo, isFormat)
        {
        }

        public override string ButtonImage
        {
            get { return DeviceInfo.PathButtonImage; }
        }
    }
}
