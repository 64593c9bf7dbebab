/*
 * Covers the UI model's output options, the joining of split parts and the loading of device data,
 * mostly through reflection on internal types in DeviceManager's assembly. A clip made by ffmpeg
 * is probed with CAVConverterClass. Parameters builds an internal OutputFileParameters, and
 * SetOutputOptions runs OutputVideoOptions against the probed converter. Each test then reads
 * converter.OutputOptions. Every instance works in its own temporary folder, which Dispose
 * deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using CAVEditLib;
using Sytemex.Converter.UI;
using Sytemex.Converter.UI.Model;
using Xunit;

namespace Sytemex.Converter.Tests
{
    /// <summary>Jobs 5 and 6: the shipped devices and formats, the strategy they choose, and the output options.</summary>
    public class ConvertTests : IDisposable
    {
        /// <summary>
        /// These flags cover the internal properties of OutputFileParameters and the internal
        /// SetOutputOptions method.
        /// </summary>
        private const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Internal model types are resolved by name from this assembly.
        /// </summary>
        private static readonly Assembly Ui = typeof(DeviceManager).Assembly;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "convert-" + Guid.NewGuid().ToString("N"));

        public ConvertTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // The options VideoRenderer hands to the converter, from a probed clip. -1 keeps the source
        // rate (Source here), -2 (auto) and a request above the source leave it to the converter (-1), a lower
        // request is kept.
        private const int Source = 1;

        /// <summary>
        /// The clip has 400k video and 128k audio. So 50000000 and 5000000 both lie above the
        /// source and give -1, while 20000 and 32000 lie below it and are kept. Source (1) is only
        /// a marker meaning "expect the probed bitrate".
        /// </summary>
        [Theory]
        [InlineData(-1, -1, Source, Source)]
        [InlineData(-2, -2, -1, -1)]
        [InlineData(50000000, 5000000, -1, -1)]
        [InlineData(20000, 32000, 20000, 32000)]
        public void OutputOptionsFollowTheBitrateRules(int videoBitrate, int audioBitrate, int expectedVideo, int expectedAudio)
        {
            ICAVConverter converter = Probe(MakeClip());

            SetOutputOptions(converter, Parameters(".avi", videoBitrate, audioBitrate));

            COutputOptions output = converter.OutputOptions;
            // The expected name is folder, backslash, VideoName, then "_My_Phone_", then the
            // extension. The space in "My Phone" becomes an underscore.
            Assert.Equal(_dir + "\\clip_My_Phone_.avi", output.FileName);
            // In these cases the .avi profile yields libxvid with qscale=31.
            Assert.Equal("libxvid", output.VideoCodec);
            Assert.Equal("qscale=31", output.ExtOptions);
            Assert.Equal(expectedVideo == Source ? converter.AVPrope.FirstVideoStreamInfo.BitRate : expectedVideo, output.VideoBitrate);
            Assert.Equal(expectedAudio == Source ? converter.AVPrope.FirstAudioStreamInfo.BitRate : expectedAudio, output.AudioBitrate);
        }

        // A taken output name gets "_(new_N)" with the first free N before the device part; a custom profile maps
        // its audio encoder.
        [Fact]
        public void TakenNameGetsNewNumberAndCustomAudioCodecIsMapped()
        {
            ICAVConverter converter = Probe(MakeClip());
            // An empty file takes the plain name, so the first free N is 1.
            File.WriteAllText(_dir + "\\clip_My_Phone_.mp3", "");
            object param = Parameters(".mp3", -1, -1);
            // A custom profile with AudioEncoder "mp3" is expected to map to libmp3lame. Since
            // .mp3 is audio only, video is expected to be disabled.
            Ui.GetType("Sytemex.Converter.UI.Model.OutputFileParameters").GetProperty("IsCustom", Internal).SetValue(param, true);
            Ui.GetType("Sytemex.Converter.UI.Model.OutputFileParameters").GetProperty("AudioEncoder", Internal).SetValue(param, "mp3");

            SetOutputOptions(converter, param);

            Assert.Equal(_dir + "\\clip_(new_1)_My_Phone_.mp3", converter.OutputOptions.FileName);
            Assert.Equal("libmp3lame", converter.OutputOptions.AudioCodec);
            Assert.True(converter.OutputOptions.DisableVideo);
        }

        // A preset's frame rate (PSP's 15000/1001) stays when the item names none.
        [Fact]
        public void PresetFrameRateStaysWhenItemNamesNone()
        {
            ICAVConverter converter = Probe(MakeClip());

            SetOutputOptions(converter, Parameters(".psp", -1, -1));

            Assert.Equal("15000/1001", converter.OutputOptions.FrameRate);
        }

        // The join's parts are concatenated in conversion order, also past ten parts.
        [Fact]
        public void JoinedPartsFollowConversionOrder()
        {
            // Each part i, named by GetSimpleFileName, holds the single byte i. The joined bytes
            // therefore show the order directly, and 12 parts include the two-digit indices 10 and
            // 11.
            Type split = Ui.GetType("Sytemex.Converter.UI.Model.CTMSplit");
            MethodInfo partName = split.GetMethod("GetSimpleFileName", BindingFlags.NonPublic | BindingFlags.Static);
            for (byte part = 0; part < 12; part++)
                File.WriteAllBytes(Path.Combine(_dir, (string)partName.Invoke(null, new object[] { (int)part })), new[] { part });
            var joined = new FileInfo(Path.Combine(_dir, "split.mpg"));

            // MergeVideoFiles is private and static, takes the target FileInfo and returns true
            // when the join succeeds.
            Assert.True((bool)split.GetMethod("MergeVideoFiles", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { joined }));

            // The parts are expected in numeric order, 0 through 11.
            Assert.Equal(Enumerable.Range(0, 12).Select(x => (byte)x), File.ReadAllBytes(joined.FullName));
        }

        // DeviceManager's loader reads every shipped device and format with its items and the settings
        // DeviceItemNormal reads (Device itself, with its WPF image field, does not load under Mono).
        [Fact]
        public void ShippedDataGivesTargetsWithSettings()
        {
            // This must run before the loader, so that the data can be found on Unix-like systems.
            ShipData();
            const BindingFlags privateStatic = BindingFlags.NonPublic | BindingFlags.Static;
            foreach (string folder in new[] { "Devices", "Formats" })
                foreach (string name in (string[])typeof(DeviceManager).GetMethod("LoadDeviceNames", privateStatic).Invoke(null, new object[] { folder }))
                {
                    // LoadDeviceInfo takes the name from LoadDeviceNames and the folder it came
                    // from.
                    var info = (DeviceInfo)typeof(DeviceManager).GetMethod("LoadDeviceInfo", privateStatic).Invoke(null, new object[] { name, folder });

                    Assert.Equal(name, info.DeviceName);
                    Assert.NotEmpty(info.DeviceItems);
                    // "FileExtention" is the key exactly as the settings use it.
                    Assert.All(info.DeviceItems, x => Assert.StartsWith(".", x.GetSettings("FileExtention").Value));
                    Assert.All(info.DeviceItems, x => Assert.NotNull(x.GetSettings("AudioBitratesNormal")));
                    // An unknown setting name returns null instead of throwing.
                    Assert.Null(info.DeviceItems[0].GetSettings("Missing"));
                }
        }

        // The code reads BaseDirectory + @"Formats\..." and opens it as a URI: where '\' is no separator, the
        // data is also put under both names.
        private static void ShipData()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            string data = root.TrimEnd('/');
            // On Windows the backslash path already resolves, so nothing is copied.
            if (Path.DirectorySeparatorChar == '\\')
                return;
            foreach (string file in new[] { "Devices", "Formats" }.SelectMany(x => Directory.GetFiles(Path.Combine(data, x), "*", SearchOption.AllDirectories)))
            {
                // Example: root "/app/" and file "/app/Formats/Mp3/a.xml" give read
                // "/app/Formats\Mp3\a.xml", which is one file name inside /app. Its slash form is
                // the original file and is skipped because it already exists.
                string read = root + file.Substring(data.Length + 1).Replace('/', '\\');
                foreach (string copy in new[] { read, read.Replace('\\', '/') }.Where(x => !File.Exists(x)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
            }
        }

        /// <summary>
        /// Creates OutputFileParameters through its non-public constructor. It sets the VideoName
        /// "clip" and the DeviceName "My Phone" that the expected file names are built from.
        /// </summary>
        private object Parameters(string type, int videoBitrate, int audioBitrate)
        {
            Type parametersType = Ui.GetType("Sytemex.Converter.UI.Model.OutputFileParameters");
            object param = Activator.CreateInstance(parametersType, true);
            parametersType.GetProperty("OutputFileType", Internal).SetValue(param, type);
            parametersType.GetProperty("OutputFolder", Internal).SetValue(param, _dir);
            parametersType.GetProperty("VideoName", Internal).SetValue(param, "clip");
            parametersType.GetProperty("DeviceName", Internal).SetValue(param, "My Phone");
            parametersType.GetProperty("VideoBitrate", Internal).SetValue(param, videoBitrate);
            parametersType.GetProperty("AudioBitrate", Internal).SetValue(param, audioBitrate);
            return param;
        }

        /// <summary>
        /// SetConverter comes first because the resulting options are written into this converter's
        /// OutputOptions, which the tests then read.
        /// </summary>
        private static void SetOutputOptions(ICAVConverter converter, object param)
        {
            var options = new OutputVideoOptions();
            options.SetConverter(converter);
            typeof(OutputVideoOptions).GetMethod("SetOutputOptions", Internal).Invoke(options, new[] { param });
        }

        private static ICAVConverter Probe(string file)
        {
            var converter = new CAVConverterClass();
            // A failed probe fails the test and shows the probe's LastErrMsg.
            Assert.True(converter.AVPrope.LoadFile(file, ""), converter.AVPrope.LastErrMsg);
            return converter;
        }

        /// <summary>
        /// Makes a 1-second 160x120 clip at 10 fps with 400k mpeg4 video and 128k MP3 audio. These
        /// bitrates are the source values that the bitrate cases compare against.
        /// </summary>
        private string MakeClip()
        {
            string clip = Path.Combine(_dir, "clip.mp4");
            var info = new ProcessStartInfo("ffmpeg", "-loglevel error -f lavfi -i testsrc=d=1:s=160x120:r=10 -f lavfi -i sine=d=1 " +
                "-c:v mpeg4 -b:v 400k -c:a libmp3lame -b:a 128k \"" + clip + "\"") { UseShellExecute = false };
            using (Process ffmpeg = Process.Start(info))
                ffmpeg.WaitForExit();
            return clip;
        }
    }
}
