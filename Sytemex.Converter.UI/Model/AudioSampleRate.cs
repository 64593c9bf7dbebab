/*
 * Defines the fixed set of sample-rate choices, Auto plus four rates from 8000 to 44100 Hz, built
 * once on first read and exposed as a read-only list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sytemex.Converter.UI.Model
{
    public class AudioSampleRate
    {
        #region Static properties

        /// <summary>
        /// Auto is one shared instance stored as -1, and it is the first entry in the list.
        /// </summary>
        private static AudioSampleRate _audioSampleRateAuto = new AudioSampleRate("Auto", -1);

        private static List<AudioSampleRate> _lstAudioSampleRates = null;
        private static ReadOnlyCollection<AudioSampleRate> _audioSampleRateCollections = null;

        #endregion

        #region Properties

        internal double SampleRate { get; private set; }
        public string SampleRateString { get; private set; }

        /// <summary>
        /// Private, so only the instances defined here exist.
        /// </summary>
        private AudioSampleRate(string strSampleRate, int sampleRate)
        {
            this.SampleRate = sampleRate;
            this.SampleRateString = strSampleRate;
        }

        public static ReadOnlyCollection<AudioSampleRate> AudioSampleRates
        {
            get
            {
                // Built lazily on first read and cached; later reads return the same wrapper,
                // which callers cannot modify.
                if (_audioSampleRateCollections == null)
                {
                    _lstAudioSampleRates = GetCollection();
                    _audioSampleRateCollections =
                            new ReadOnlyCollection<AudioSampleRate>(_lstAudioSampleRates);
                }
                return _audioSampleRateCollections;
            }
        }

        private static List<AudioSampleRate> GetCollection()
        {
            // The order here is the list order; Auto is the same static instance, not a new one.
            return new List<AudioSampleRate>()
                    {
                            AudioSampleRateAuto,
                            new AudioSampleRate("8000", 8000),
                            new AudioSampleRate("11025", 11025),
                            new AudioSampleRate("22050", 22050),
                            new AudioSampleRate("44100", 44100),
                    };
        }

        public static AudioSampleRate AudioSampleRateAuto
        {
            get { return _audioSampleRateAuto; }
        }
        #endregion
    }
}
