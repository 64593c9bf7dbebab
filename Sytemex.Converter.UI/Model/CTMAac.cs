/*
 * Describes the AAC output target for the audio conversion model. It supplies a 48-channel limit
 * and its own bitrate and sample-rate lists to the shared CTMAudioDefault logic. After the base
 * options are applied, it adjusts a mono result.
 */
using System;
using CAVEditLib;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.Model
{
    internal class CTMAac : CTMAudioDefault
    {
        protected override int MaxChannelCount
        {
            get
            {
                return 48;//Maximum channel count for aac codec
            }
        }

        /// <summary>
        /// AAC bitrates up to the 256000 ceiling: 320000 becomes 256000 while 128000 passes
        /// through unchanged.
        /// </summary>
        protected override int[] SupportedBitrates
        {
            get
            {
                return new int[] { 32000, 48000, 64000, 96000, 128000, 160000, 192000, 224000, 256000 };
            }
        }

        protected override int[] SupportedSampleRates
        {
            get
            {
                return new int[] { 8000, 11025, 12000, 16000, 22050, 24000, 32000, 44100, 48000 };
            }
        }

        internal override void SetOutputOptions(ICAVConverter converter, OutputVideoOptions options)
        {
            base.SetOutputOptions(converter, options);

            // A single-channel result is raised to two channels, and the codec is set to "aac"
            // only in that case. Any other channel count keeps whatever the base call chose.
            if (converter.OutputOptions.AudioChannels == 1)
            {
                converter.OutputOptions.AudioChannels = 2;
                converter.OutputOptions.AudioCodec = "aac";
            }
        }

    }

}
