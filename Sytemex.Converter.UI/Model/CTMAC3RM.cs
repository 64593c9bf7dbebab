/*
 * Describes an audio target by overriding three capability properties of CTMAudioDefault: nineteen
 * allowed bitrates from 32000 to 640000, at most six channels, and sample rates of 32000, 44100 or
 * 48000.
 */
using System;
using Sytemex.Converter.UI.Model;

namespace Sytemex.Converter.UI.Model
{
    class CTMAc3Rm : CTMAudioDefault
    {
        protected override int[] SupportedBitrates
        {
            get
            {
                // Each read builds a new array, so a caller that changes the returned array cannot
                // alter what other callers see.
                return new int[]
                {
                    32000,
                    40000,
                    48000,
                    56000,
                    64000,
                    80000,
                    96000,
                    112000,
                    128000,
                    160000,
                    192000,
                    224000,
                    256000,
                    320000,
                    384000,
                    448000,
                    512000,
                    576000,
                    640000
                };
            }
        }
        protected override int MaxChannelCount
        {
            get
            {
                return 6;
            }
        }
        protected override int[] SupportedSampleRates
        {
            get
            {
                return new int[]
                {
                    32000,
                    44100,
                    48000
               };
            }
        }
    }
}
