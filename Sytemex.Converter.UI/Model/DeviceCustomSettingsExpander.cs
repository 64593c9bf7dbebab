/*
 * Holds user overrides for codecs, bitrates, frame rate, frame size, channels, sample rate and
 * sound, with fixed choice lists for the view. Each property setter goes through Set, which on a
 * real change calls ApplySettingsToSelectedItem and then raises the change notification.
 * ApplySettings lets the base expander apply its part first, then copies each override that is not
 * at its auto value onto the given item. HasSound is copied in every case.
 */
using System.Collections.Generic;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// The expander of the formats: besides items and quality it lets the user set codecs,
    /// bitrates, frame rate and size, and sound. Auto (empty, 0, -1) leaves the item's own value.
    /// </summary>
    public class DeviceCustomSettingsExpander : DeviceExpander
    {
        /// <summary>
        /// The empty first entry is the auto choice, which the IsNullOrEmpty checks in
        /// ApplySettings skip.
        /// </summary>
        private static readonly string[] _videoCodecs = { "", "libx264", "mpeg4", "libxvid", "wmv2", "flv" };
        private static readonly string[] _audioCodecs = { "", "AAC", "AC3", "FLAC", "MP3", "COPY" };
        /// <summary>
        /// 0 is auto; the other values are in bit/s and are copied unchanged, unlike the video
        /// bitrate.
        /// </summary>
        private static readonly int[] _audioBitrates = { 0, 64000, 96000, 128000, 160000, 192000, 256000, 320000 };
        /// <summary>
        /// -1 is auto; only 1 or 2 pass the positive check in ApplySettings.
        /// </summary>
        private static readonly int[] _audioChannelsList = { -1, 1, 2 };

        private string _videoCodec = "";
        private VideoBitrate _videoBitrate = VideoBitrate.VideoBitrateAuto;
        private VideoFrameRate _frameRate = VideoFrameRate.VideoFrameRateAuto;
        /// <summary>
        /// While this is true, the width and height fields are ignored and the item keeps its own
        /// frame size.
        /// </summary>
        private bool _isOriginalFrame = true;
        private int _frameWidth;
        private int _frameHeight;
        private string _audioCodec = "";
        private int _audioBitrate;
        private int _audioChannels = -1;
        private AudioSampleRate _audioSampleRate = AudioSampleRate.AudioSampleRateAuto;
        private bool _hasSound = true;

        public IEnumerable<string> VideoCodecs { get { return _videoCodecs; } }
        public IEnumerable<string> AudioCodecs { get { return _audioCodecs; } }
        public IEnumerable<int> AudioBitrates { get { return _audioBitrates; } }
        public IEnumerable<int> AudioChannelsList { get { return _audioChannelsList; } }

        public string VideoCodec { get { return _videoCodec; } set { Set(ref _videoCodec, value, "VideoCodec"); } }
        public VideoBitrate VideoBitrate { get { return _videoBitrate; } set { Set(ref _videoBitrate, value, "VideoBitrate"); } }
        public VideoFrameRate FrameRate { get { return _frameRate; } set { Set(ref _frameRate, value, "FrameRate"); } }
        public bool IsOriginalFrame { get { return _isOriginalFrame; } set { Set(ref _isOriginalFrame, value, "IsOriginalFrame"); } }
        public int FrameWidth { get { return _frameWidth; } set { Set(ref _frameWidth, value, "FrameWidth"); } }
        public int FrameHeight { get { return _frameHeight; } set { Set(ref _frameHeight, value, "FrameHeight"); } }
        public string AudioCodec { get { return _audioCodec; } set { Set(ref _audioCodec, value, "AudioCodec"); } }
        public int AudioBitrate { get { return _audioBitrate; } set { Set(ref _audioBitrate, value, "AudioBitrate"); } }
        public int AudioChannels { get { return _audioChannels; } set { Set(ref _audioChannels, value, "AudioChannels"); } }
        public AudioSampleRate AudioSampleRate { get { return _audioSampleRate; } set { Set(ref _audioSampleRate, value, "AudioSampleRate"); } }
        public bool HasSound { get { return _hasSound; } set { Set(ref _hasSound, value, "HasSound"); } }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // object.Equals handles null strings and boxed value types, so an unchanged value,
            // null to null included, neither applies settings nor notifies.
            if (Equals(field, value))
                return;
            field = value;
            ApplySettingsToSelectedItem();
            OnPropertyChanged(propertyName);
        }

        internal override void ApplySettings(DeviceItemBase item)
        {
            // This runs first, so a value set below replaces one the base may have set on the same
            // property.
            base.ApplySettings(item);
            if (!string.IsNullOrEmpty(_videoCodec))
                item.VideoCodec = _videoCodec;
            // The list is in kbit/s.
            if (_videoBitrate != null && _videoBitrate.Bitrate > 0)
                item.VideoBitrate = _videoBitrate.Bitrate * 1000;
            if (_frameRate != null && _frameRate.FrameRate > 0)
                item.FrameRate = _frameRate.FrameRate;
            // Both sides must be positive; a custom size with one side at 0 leaves the item's size
            // unchanged.
            if (!_isOriginalFrame && _frameWidth > 0 && _frameHeight > 0)
            {
                item.Width = _frameWidth;
                item.Height = _frameHeight;
            }
            if (!string.IsNullOrEmpty(_audioCodec))
                item.AudioCodec = _audioCodec;
            if (_audioBitrate > 0)
                item.AudioBitrate = _audioBitrate;
            if (_audioChannels > 0)
                item.AudioChannels = _audioChannels;
            if (_audioSampleRate != null && _audioSampleRate.SampleRate > 0)
                item.SampleRate = (int)_audioSampleRate.SampleRate;
            // Sound has no auto state: unchecking it always reaches the item, and so does checking
            // it again.
            item.HasSound = _hasSound;
        }
    }
}
