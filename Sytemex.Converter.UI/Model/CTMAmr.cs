/*
 * Restricts an audio conversion to mono, an 8000 sample rate and one of eight fixed bitrates. The
 * audio base class caps the channel count and snaps any other bitrate or rate to a listed value.
 */
using System;

namespace Sytemex.Converter.UI.Model
{
    internal class CTMAmr : CTMAudioDefault
    {
        #region MaxChannelCount

        protected override int MaxChannelCount
        {
            get { return 1; }
        }

        #endregion

        #region SupportedBitrates

        protected override int[] SupportedBitrates
        {
            get
            {
                // Kept ascending for the base class's binary search. For example, a source at 9000
                // becomes 10200, and an unknown rate (0 or less) becomes 12200.
                return new int[]
                            {
                                4750,
	                            5150,
	                            5900,
	                            6700,
	                            7400,
	                            7950,
	                            10200,
	                            12200
                            };
            }
        }

        #endregion

        #region SupportedSampleRates

        protected override int[] SupportedSampleRates
        {
            // A single entry, so every source rate other than 8000 is replaced by 8000.
            get { return new int[]{8000}; }
        }

        #endregion
    }
}
