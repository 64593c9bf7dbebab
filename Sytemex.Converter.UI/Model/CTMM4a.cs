/*
 * Sets up AAC audio output: up to 48 channels, with the bitrate and sample rate snapped by the
 * base class to the values listed here.
 */
using System;

namespace Sytemex.Converter.UI.Model
{
    class CTMM4a : CTMAudioDefault
    {
        #region MaxChannelCount
        protected override int MaxChannelCount
        {
            get { return 48; }
        }
        #endregion
        #region SupportedBitrates

        protected override int[] SupportedBitrates
        {
            // For example, 160000 gives 256000, 100000 gives 128000, and an unknown bitrate (0 or
            // less) gives 256000.
            get { return new int[]{128000, 256000}; }
        }
        #endregion
        #region SupportedSampleRates

        protected override int[] SupportedSampleRates
        {
            get
            {
                return new int[]
                      {
                            8000,
                            11025,
                            12000,
                            16000,
                            22050,
                            24000,
                            32000,
                            44100,
                            48000
                      };
            }
        }
        #endregion

        #region Methods
        internal override void SetOutputOptions (CAVEditLib.ICAVConverter converter, OutputVideoOptions options)
        {
            base.SetOutputOptions (converter, options);

            // Set after the base call, so any codec chosen by the shared options is overwritten.
            converter.OutputOptions.AudioCodec = "aac";
        }
        #endregion
    }
}
