/*
 * Holds one name and its string value, both marked as data members so DataContractSerializer
 * writes and restores them.
 */
using System;
using System.Runtime.Serialization;

namespace Sytemex.Converter.UI.Model
{
    [DataContract()]
    public class DeviceSetting
    {
        [DataMember()]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }

        public DeviceSetting()
        {
        }

        /// <summary>
        /// Stores both arguments as given, with no checks, so either may be null.
        /// </summary>
        public DeviceSetting(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
