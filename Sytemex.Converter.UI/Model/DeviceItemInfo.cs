using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// One profile of a device with its named settings.
    /// </summary>
    [DataContract]
    public class DeviceItemInfo
    {
        [DataMember]
        public string DeviceItemName { get; set; }
        [DataMember]
        public string ImageName { get; set; }
        [DataMember]
        public List<DeviceSetting> Settings { get; set; }

        public string PathItemImage { get; set; }

        /// <summary>
        /// Null when the item has no setting of that name.
        /// </summary>
        public DeviceSetting GetSettings(string name)
        {
            return Settings == null ? null : Settings.FirstOrDefault(x => x.Name == name);
        }
    }
}
