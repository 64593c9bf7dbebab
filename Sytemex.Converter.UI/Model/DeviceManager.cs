/*
 * Loads the catalogues of devices and formats from XML files under the application's base
 * directory and turns them into Device objects. It also tracks which single item is selected
 * across both lists. LoadDeviceNames reads a string array of names from an index file,
 * LoadDeviceInfo deserializes one XML file per name, and LoadDeviceInfoPathToImage attaches
 * whichever icon files exist in a folder named after the device; GetDevices combines these into
 * Device or DeviceExt objects. GetAllDevices and GetAllFormats cache their lists on the one shared
 * instance. The button-state helpers and RefreshIsSelectedDeviceItem read only those cached lists,
 * so they have nothing to act on until the getters have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Sytemex.Converter.UI.Utils;
using Sytemex.Converter.UI.ViewModel;
using System.Xml;
using System.Runtime.Serialization;

namespace Sytemex.Converter.UI.Model
{

    /// <summary>
    /// Derives from ViewModelBase so bindings receive OnPropertyChanged notifications for the
    /// selection properties below.
    /// </summary>
    public class DeviceManager : ViewModelBase
    {
        /// <summary>
        /// Lazily created shared instance returned by Instance; the private constructor keeps other
        /// code from creating more.
        /// </summary>
        private static DeviceManager _manager;
        /// <summary>
        /// Cached device list, null until GetAllDevices first succeeds; after that it is reused
        /// even when empty.
        /// </summary>
        private List<Device> _lstDevices;
        /// <summary>
        /// Cached format list, filled by GetAllFormats in the same way as the device list.
        /// </summary>
        private List<Device> _lstFormats;

        public static DeviceManager Instance
        {
            get
            {
                // Created on first access and returned unchanged afterwards.
                if (_manager == null)
                    _manager = new DeviceManager();
                return _manager;
            }
        }

        /// <summary>
        /// Private so the class can only be reached through Instance.
        /// </summary>
        private DeviceManager()
        {
            
        }

        /// <summary>
        /// Деактивация всех кнопок кроме одной
        /// </summary>
        /// <param name="device"></param>
        private static void DeactiveAllDeviceButOne(Device device, List<Device> lst)
        {
            // A list that has not been loaded yet is skipped, so a call before GetAllDevices or
            // GetAllFormats changes nothing in that list.
            if (lst == null)
                return;

            foreach (var otherDevice in lst)
            {
                // Uses reference comparison, so only the passed instance keeps its pressed state;
                // when device is null, every pressed button in the list is released.
                if (otherDevice.IsPressedButton && otherDevice != device)
                    otherDevice.IsPressedButton = false;
            }
        }

        /// <summary>
        /// Проверка, выбран ли или какой-либо девайс
        /// </summary>
        /// <param name="lstDevices"></param>
        /// <returns></returns>
        private static bool IsContentSelectedDeviceItem(ref int countPressedButton, List<Device> lstDevices)
        {
            //если lstDevices null - пустой список
            if (lstDevices == null)
                return false;

            // countPressedButton is passed by ref so one counter adds up across the device and
            // format lists; for example one pressed device plus one pressed format gives 2, which
            // RefreshIsSelectedDeviceItem logs as an error.
            bool result = false;
            foreach (var device in lstDevices)
            {
                // The loop does not stop at the first hit, so every pressed item is counted.
                if (device.IsPressedButton)
                {
                    result = true;
                    countPressedButton++;
                }
            }

            return result;
        }

        /// <summary>
        /// Null means nothing is selected; IsSelectedDeviceItem is computed from this field.
        /// </summary>
        private DeviceItemBase _selectedDeviceItem = null;
        public DeviceItemBase SelectedDeviceItem
        {
            get { return _selectedDeviceItem; }
            set
            {
                // Assigning the same reference does nothing: no YouTube check, no log, no
                // notifications.
                if (_selectedDeviceItem == value)
                    return;
                _selectedDeviceItem = value;

                // Recomputed on each change: true only when the new item's Name contains YOUTUBE
                // in any letter case, so a name such as "YouTube HD" matches; a null item sets it
                // to false.
                bool isSelectedDeviceYoutube = false;
                if (_selectedDeviceItem != null &&_selectedDeviceItem.Name.ToUpperInvariant().IndexOf("YOUTUBE", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    isSelectedDeviceYoutube = true;
                }

                // Assigned through the property so its own change notification fires.
                IsSelectedDeviceYoutube = isSelectedDeviceYoutube;
                if(value != null) Logger.Instance.WriteInfo("SelectedDeviceItem {0}", value.ToString());
                OnPropertyChanged("SelectedDeviceItem");
                // IsSelectedDeviceItem has no setter of its own, so it has to be raised here for
                // bindings to refresh.
                OnPropertyChanged("IsSelectedDeviceItem");
            }
        } 

         private bool _isSelectDeviceYouTube = false;

        public bool IsSelectedDeviceYoutube
        {
            get { return _isSelectDeviceYouTube; }
            set {
                // Raises the notification only on a real change of value.
                if (_isSelectDeviceYouTube == value) return;
                _isSelectDeviceYouTube = value;
                OnPropertyChanged("IsSelectedDeviceYoutube");        
            }
        }

        public bool IsSelectedDeviceItem
        {
            // True whenever some item is selected; depends only on the backing field.
            get { return _selectedDeviceItem != null; }
        }
       
        

        #region Методы

        /// <summary>
        /// Метод выдает готовые устройства (форматы) по списку имен
        /// </summary>
        /// <param name="deviceNames"></param>
        /// <param name="folderName"></param>
        /// <returns></returns>
        private static List<Device> GetDevices(string[] deviceNames, string folderName, bool isFormats)
        {
            // A null name list gives null rather than an empty list; both public callers check for
            // null names before calling.
            if (deviceNames == null)
                return null;

            List<Device> result = new List<Device>();
         
            foreach (string deviceName in deviceNames)
            {
                // Names whose XML file is missing or fails to deserialize come back as null and
                // are skipped, so the result can be shorter than deviceNames.
                DeviceInfo deviceInfo = DeviceManager.LoadDeviceInfo(deviceName, folderName);
                if (deviceInfo != null)
                {
                    DeviceManager.LoadDeviceInfoPathToImage(deviceInfo, folderName);
                    // DeviceExt is chosen only when a plain button_device.png was found for the
                    // device, otherwise a Device; isFormats selects the two-argument constructor
                    // in either case.
                    if (!string.IsNullOrEmpty(deviceInfo.PathButtonImage))
                        result.Add(isFormats ? new DeviceExt(deviceInfo, true) : new DeviceExt(deviceInfo));
                    else
                        result.Add(isFormats ? new Device(deviceInfo, true) : new Device(deviceInfo));
                }
            }
            return result;
        }

        /// <summary>
        /// Метод выдает готовые устройства из директории Devices
        /// </summary>
        /// <returns></returns>
        public Device[] GetAllDevices() {
            try
            {
                // Later calls return a new array over the cached list and never reread the disk.
                if (this._lstDevices != null) return this._lstDevices.ToArray();

                // Folder under the base directory; it also names the index file, giving
                // Devices\Devices.xml.
                string folderName = "Devices";

                string[] deviceNames = DeviceManager.LoadDeviceNames(folderName);
                // A missing or unreadable index caches an empty list, so later calls do not retry.
                if (deviceNames == null)
                    this._lstDevices = new List<Device>();
                else
                    this._lstDevices = DeviceManager.GetDevices(deviceNames, folderName, false);


                // The array is new, but the Device objects in it are the same ones the cache
                // holds.
                return this._lstDevices.ToArray();
            }
            catch (Exception ex)
            {
                // An empty or null name in the index makes LoadDeviceInfo throw inside GetDevices;
                // it lands here before the cache is assigned, so the cache stays null, the caller
                // gets an empty array and the next call tries again.
                Logger.Instance.WriteError("DeviceManager.GetAllDevices", "Error while forming devices collection", ex);
                return new Device[] { };
            }
        }

        /// <summary>
        /// Метод выдает готовые форматы из директории Formats
        /// </summary>
        /// <returns></returns>
        public Device[] GetAllFormats()
        {

            try
            {
                // Same caching as GetAllDevices, kept in its own field.
                if (this._lstFormats != null) return this._lstFormats.ToArray();

                // The index file here is Formats\Formats.xml.
                string folderName = "Formats";

                string[] deviceNames = DeviceManager.LoadDeviceNames(folderName);
                // A missing index caches an empty format list.
                if (deviceNames == null)
                    this._lstFormats = new List<Device>();
                else
                    this._lstFormats = DeviceManager.GetDevices(deviceNames, folderName, true);

                // Returns a new array over the cached format list.
                return this._lstFormats.ToArray();
            }
            catch (Exception ex)
            {
                // As for devices, a failure before assignment leaves the format cache null and
                // returns an empty array.
                Logger.Instance.WriteError("DeviceManager.GetAllFormats", "Error while forming devices collection", ex);
                return new Device[] { };
            }

        }


        /// <summary>
        /// Деактивация всех кнопок кроме одной
        /// </summary>
        /// <param name="device"></param>
        public void DeactiveAllDeviceButOne(Device device)
        {
            // Both lists are cleared, so pressing a device also releases any pressed format and
            // the reverse.
            DeactiveAllDeviceButOne(device, _lstDevices);
            DeactiveAllDeviceButOne(device, _lstFormats);
        }

        

        #endregion

        #region Loading gainers information from xml-files

        /// <summary>
        /// Метод считывает XML файл и конвертирует его в объект класса DeviceInfo
        /// </summary>
        /// <param name="deviceName"></param> имя файла без расширения
        /// <param name="folderName"></param> имя директории где лежат XML-файлы
        /// <returns></returns>
        private static DeviceInfo LoadDeviceInfo(string deviceName, string folderName)
        {

            // Null or empty names throw, and GetDevices does not catch this, so one bad name
            // empties the whole load in the public getter.
            if (string.IsNullOrEmpty(deviceName))
                throw new ArgumentNullException("deviceName", "Argument deviceName not nullable");

            // Built by concatenation with a backslash, for example the base directory + "Devices"
            // + "\" + "Phone" + ".xml".
            string filePath = AppDomain.CurrentDomain.BaseDirectory + folderName + @"\" + deviceName + ".xml";

            DeviceInfo result = null;
            DataContractSerializer serializer = new DataContractSerializer(typeof(DeviceInfo));
            // A missing file is logged as a warning and returns null, which GetDevices skips.
            if (!File.Exists(filePath))
            {
                Logger.Instance.WriteWarning("LoadDeviceInfo", "Couldn't file file " + deviceName + ".xml Full name: " + filePath);
                return null;
            }
            XmlReader reader = null;
            try
            {

                reader = XmlReader.Create(filePath);
                // Deserialization errors are caught below and logged, leaving result null.
                result = (DeviceInfo)serializer.ReadObject(reader);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("DeviceManager.LoadDeviceInfo", "Error while reading device from file '" + filePath + "'", ex);
                
            }
            finally
            {
                // The reader is closed whether or not ReadObject succeeded.
                if (reader != null)
                    reader.Close();
            }


            return result;
        }

        /// <summary>
        /// Метод задает полные пути ко всем иконкам устройства(формата), заданным в DeviceInfo
        /// </summary>
        /// <param name="deviceInfo"></param> передаем полностью готовую структуру        
        /// <param name="folderName"></param> имя директории где лежат XML-файлы
        private static void LoadDeviceInfoPathToImage(DeviceInfo deviceInfo, string folderName)
        {
            // Null input is ignored.
            if(deviceInfo == null)
                return;

            try
            {
                string tempDeviceFolder = AppDomain.CurrentDomain.BaseDirectory + folderName + @"\" + deviceInfo.DeviceName;
                // DeviceFolder is set only when the folder exists; LoadDeviceItemImagePath later
                // depends on this value.
                if (Directory.Exists(tempDeviceFolder))
                    deviceInfo.DeviceFolder = tempDeviceFolder;

                //Temp variable
                string tempPath;

                // Set path for normal image
                tempPath = AppDomain.CurrentDomain.BaseDirectory + folderName + @"\" + deviceInfo.DeviceName + @"\button_device_normal.png";
                // Each of the four image paths is assigned only if its file exists; otherwise the
                // property keeps whatever value it had.
                if (File.Exists(tempPath))
                    deviceInfo.PathButtonImageNormal = tempPath;

                // Set path for over image
                tempPath = AppDomain.CurrentDomain.BaseDirectory + folderName + @"\" + deviceInfo.DeviceName + @"\button_device_over.png";
                if (File.Exists(tempPath))
                    deviceInfo.PathButtonImageOver = tempPath;

                // Set path for pressed image
                tempPath = AppDomain.CurrentDomain.BaseDirectory + folderName + @"\" + deviceInfo.DeviceName + @"\button_device_pressed.png";
                if (File.Exists(tempPath))
                    deviceInfo.PathButtonImagePressed = tempPath;

                // This plain button image is the one GetDevices checks when choosing DeviceExt
                // over Device.
                tempPath = AppDomain.CurrentDomain.BaseDirectory + folderName + @"\" + deviceInfo.DeviceName + @"\button_device.png";
                if (File.Exists(tempPath))
                    deviceInfo.PathButtonImage = tempPath;
            }
            catch (Exception e)
            {
                // Any paths assigned before an exception stay set; the exception is only logged.
                Logger.Instance.WriteError("DeviceManager.LoadDeviceInfoPathToImage()","Error while getting icons paths", e);
            }
        }

        /// <summary>
        /// Метод считывает XML файл и конвертирует его в объект класса строковый массив
        /// </summary>
        /// <param name="folderName">папка, где лежат XML-файлы</param>        
        /// <returns></returns>
        private static string[] LoadDeviceNames(string folderName)
        {

            // The index file carries the folder's own name, for example Formats\Formats.xml, and
            // holds a serialized string array.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + folderName + @"\" + folderName + ".xml";

            string[] result = null;
            DataContractSerializer serializer = new DataContractSerializer(typeof(string[]));

            // A missing index returns null without any log entry; the callers turn null into an
            // empty cached list.
            if (!File.Exists(filePath)) return null;
            XmlReader reader = null;
            try
            {
                reader = XmlReader.Create(filePath);
                result = (string[])serializer.ReadObject(reader);
            }
            catch (Exception ex)
            {
                // Parse errors are logged and also return null.
                Logger.Instance.WriteError("DeviceManager.LoadDeviceNames", "Error while forming devices list form '" + filePath + "'", ex);
            }
            finally
            {
                // The reader is closed on both the success and the error path.
                if (reader != null)
                    reader.Close();
            }
           
            return result;
        }

        #endregion

        #region Loading DeviceItems used DeviceInfo

        /// <summary>
        /// Метод задает путь к файлу картинки DeviceItemInfo
        /// </summary>
        /// <param name="deviceItem"></param> элемент, для устройства которого ищется картинка
        /// <param name="deviceItemInfo"></param> передаем полностью готовую структуру 
        internal static void LoadDeviceItemImagePath(DeviceItemNormal deviceItem, DeviceItemInfo deviceItemInfo)
        {
            //Берется родительский элеменет (наше устройство, для которого создаются элементы)
            //При условии что он есть, а он должен, точно должен быть

            if (deviceItem == null)
                return;

            // Without item info there is nothing to fill in.
            if (deviceItemInfo == null)
                return;

            try
            {
                // DeviceFolder is set by LoadDeviceInfoPathToImage only when the device folder
                // existed; if it is null, Directory.Exists returns false and nothing is set.
                string ParentDeviceFolder = deviceItem.ParentDevice.DeviceFolder;
                if (!Directory.Exists(ParentDeviceFolder))
                    return;

                // The image is ImageName plus .png placed directly in the device folder;
                // PathItemImage is left unchanged when that file is absent.
                string tempPath = ParentDeviceFolder + "\\" + deviceItemInfo.ImageName + ".png";
                if (File.Exists(tempPath))
                    deviceItemInfo.PathItemImage = tempPath;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("DeviceManager.LoadDeviseItemImagePath()", "Error creating paths to icons from files", ex);
            }
        }

        #endregion

        // Вызывается экземплями Device...
        internal void RefreshIsSelectedDeviceItem()
        {
            // One shared counter, filled by both scans below.
            int countPressedButton = 0;
            //Обходим список устройство, ишем нажатое устройство что бы выставить нормальное состояние
            bool isContentDevicesSelected = IsContentSelectedDeviceItem(ref countPressedButton, _lstDevices);
            bool isContentFormatsSelected = IsContentSelectedDeviceItem(ref countPressedButton, _lstFormats);

            // More than one pressed button across both lists is logged as an error but left as it
            // is.
            if (countPressedButton > 1)
                Logger.Instance.WriteError("DeviceManager", "countPressedButton = " + countPressedButton.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // The selection is cleared only when nothing is pressed in either list; if any button
            // is still pressed, SelectedDeviceItem is kept.
            if (!isContentDevicesSelected && !isContentFormatsSelected)
            {
                // Cleared through the setter, so SelectedDeviceItem is notified and
                // IsSelectedDeviceYoutube goes back to false.
                SelectedDeviceItem = null;
                // When SelectedDeviceItem was already null the setter returns early, so this is
                // the only notification in that case.
                OnPropertyChanged("IsSelectedDeviceItem");

            }
            
        }

     
    }
}
