/*
 * Provides a fixed list of video bitrate choices, each pairing display text with an integer value.
 * The first entry is the shared "Auto" choice with value 0, followed by values doubling from 100
 * to 12800. The constructor is private, so the list entries are the only instances, and ToString
 * returns the display text so that bound controls show it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

#endregion

namespace Sytemex.Converter.UI.Model
{
    public class VideoBitrate
    {
        #region Bitrate

        internal int Bitrate { get; private set; }

        #endregion

        #region BitrateString

        public string BitrateString { get; private set; }

        #endregion

        #region Constructor

        private VideoBitrate (string strBitrate, int bitrate)
        {
            Bitrate = bitrate;
            BitrateString = strBitrate;
        }

        #endregion

        #region VideoBitrates

        /// <summary>
        /// Created once and also placed first in the list, so VideoBitrateAuto and VideoBitrates[0]
        /// are the same object and can be compared by reference.
        /// </summary>
        private static VideoBitrate _videoBitrateAuto = new VideoBitrate ("Auto", 0);

        private static List<VideoBitrate> _lstVideoBitrates = null;
        private static ReadOnlyCollection<VideoBitrate> _videoBitratesCollections = null;

        public static ReadOnlyCollection<VideoBitrate> VideoBitrates
        {
            get
            {
                // Built on the first read and reused afterwards. The read-only wrapper stops
                // callers from changing the private backing list.
                if (_videoBitratesCollections == null)
                {
                    _lstVideoBitrates = GetCollection ();
                    _videoBitratesCollections = new ReadOnlyCollection<VideoBitrate> (_lstVideoBitrates);
                }
                return _videoBitratesCollections;
            }
        }

        private static List<VideoBitrate> GetCollection ()
        {
            return new List<VideoBitrate>
            {
                _videoBitrateAuto,
                new VideoBitrate ("100", 100),
                new VideoBitrate ("200", 200),
                new VideoBitrate ("400", 400),
                new VideoBitrate ("800", 800),
                new VideoBitrate ("1600", 1600),
                new VideoBitrate ("3200", 3200),
                new VideoBitrate ("6400", 6400),
                new VideoBitrate ("12800", 12800),
            };
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns the display text, for example "Auto" or "1600".
        /// </summary>
        public override string ToString ()
        {
            return BitrateString;
        }

        #endregion

        #region VideoBitrateAuto

        public static VideoBitrate VideoBitrateAuto
        {
            get { return _videoBitrateAuto; }
        }

        #endregion
    }
}
