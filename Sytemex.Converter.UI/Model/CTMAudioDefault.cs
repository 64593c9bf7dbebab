#region Using directives

using System;
using System.Linq;
using CAVEditLib;

#endregion

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Base for audio-only formats: after the shared options are applied, channel count, bitrate
    /// and sample rate are clamped to what the derived format declares.
    /// </summary>
    internal abstract class CTMAudioDefault : ConversionTaskManager
    {
        #region MaxChannelCount

        protected abstract int MaxChannelCount
        {
            get;
        }

        #endregion

        #region SupportedBitrates

        protected abstract int[] SupportedBitrates
        {
            get;
        }

        #endregion

        #region SupportedSampleRates

        protected abstract int[] SupportedSampleRates
        {
            get;
        }

        #endregion

        #region Methods

        internal override void SetOutputOptions (ICAVConverter converter, OutputVideoOptions options)
        {
            base.SetOutputOptions (converter, options);
            // An audio file carries no picture stream (a cover goes into the tags).
            converter.OutputOptions.DisableVideo = true;
            // -1 keeps the source's value, which is then snapped to the list like any other.
            if (converter.OutputOptions.AudioBitrate == -1)
                converter.OutputOptions.AudioBitrate = converter.AVPrope.FirstAudioStreamInfo.BitRate;
            if (converter.OutputOptions.AudioSampleRate == -1)
                converter.OutputOptions.AudioSampleRate = converter.AVPrope.FirstAudioStreamInfo.SampleRate;

            // Channel count is capped, never raised, so a mono source stays mono; unset (-1)
            // becomes mono for a mono-only format.
            if (converter.OutputOptions.AudioChannels > MaxChannelCount ||
                (converter.OutputOptions.AudioChannels == -1 && MaxChannelCount == 1))
                converter.OutputOptions.AudioChannels = MaxChannelCount;

            // Values already in the list are kept as they are; only unsupported ones are replaced
            // by the nearest listed value.
            if (!SupportedBitrates.Contains (converter.OutputOptions.AudioBitrate))
            {
                converter.OutputOptions.AudioBitrate =
                    GetOptimalBitrate (SupportedBitrates, converter.OutputOptions.AudioBitrate);
            }

            if (!SupportedSampleRates.Contains (converter.OutputOptions.AudioSampleRate))
            {
                converter.OutputOptions.AudioSampleRate =
                    GetOptimalSampleRate (SupportedSampleRates, converter.OutputOptions.AudioSampleRate);
            }
        }

        private static int GetOptimalBitrate (int[] array, int valueToFind)
        {
            int index = FindNearestIndex (array, valueToFind);
            return array[index];
        }

        private static int GetOptimalSampleRate (int[] array, int valueToFind)
        {
            int index = FindNearestIndex (array, valueToFind);
            return array[index];
        }

        /// <summary>
        /// Arrays must be sorted ascending for BinarySearch. A value of zero or less (unknown) maps
        /// to the last (highest) entry. A value between entries takes the next higher one, e.g. 160000 in
        /// {128000, 256000} gives 256000, and a value above every entry gives the last one.
        /// </summary>
        private static int FindNearestIndex (int[] array, int valueToFind)
        {
            int index = valueToFind <= 0 ? array.Length - 1 : Array.BinarySearch (array, valueToFind);

            if (index < 0)
            {
                // ~index is the insertion point, the first element greater than the value.
                if (valueToFind != 0) index = ~index;
                // An insertion point past the end means the value exceeds every entry, so the
                // largest one is used.
                index = index == array.Length ? array.Length - 1 : index;
            }

            return index;
        }
        #endregion
    }
}
