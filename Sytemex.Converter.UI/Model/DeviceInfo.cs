using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// A device or format as stored in its XML file; the folder and button image paths are filled
    /// in after loading.
    /// </summary>
    [DataContract]
    public class DeviceInfo
    {
        [DataMember]
        public string DeviceName { get; set; }
        [DataMember]
        public List<DeviceItemInfo> DeviceItems { get; set; }

        public string DeviceFolder { get; set; }
        public string PathButtonImage { get; set; }
        public string PathButtonImageNormal { get; set; }
        public string PathButtonImageOver { get; set; }
        public string PathButtonImagePressed { get; set; }
    }
}
