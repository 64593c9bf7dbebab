/*
 * Narrows the bitrate and sample-rate lists inherited from CTMMp3 to fixed values in bits per
 * second and hertz.
 */
using System;

namespace Sytemex.Converter.UI.Model
{
    class CTMMp2 : CTMMp3
    {
        protected override int[] SupportedBitrates
        {
            // Each read builds a new array.
            get { return new int[]{32000, 40000, 48000, 56000, 64000, 80000, 96000, 112000, 128000, 144000, 160000, 192000}; }
        }

        protected override int[] SupportedSampleRates
        {
            get { return new int[] { 16000, 22050, 24000, 32000, 44100, 48000 }; }
        }
    }
}
