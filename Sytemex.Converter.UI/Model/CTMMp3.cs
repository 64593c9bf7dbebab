/*
 * Describes the MP3 output target: at most 2 channels, bitrates from 8000 to 320000, and the same
 * sample-rate list as AAC. After conversion, it rewrites the output file's ID3v2 tag as version
 * 2.3 and then runs the base tagging step, so the base step sees the normalized tag.
 */
using System;
using ID3Sharp;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.Model
{
    internal class CTMMp3 : CTMAudioDefault
    {
        protected override int MaxChannelCount
        {
            get
            {
                return 2;//Maximum channel count for mp3 codec
            }
        }

        protected override int[] SupportedBitrates
        {
            get
            {
                return new int[] { 8000, 16000, 24000, 32000, 40000, 48000, 56000, 64000, 80000, 96000, 112000, 128000, 144000, 160000, 192000, 224000,256000, 320000 };
            }
        }

        protected override int[] SupportedSampleRates
        {
            get
            {
                return new int[] { 8000, 11025, 12000, 16000, 22050, 24000, 32000, 44100, 48000 };
            }
        }

        internal override void SetTags()
        {
            // Without a converted output file on disk, all tagging is skipped, including the base
            // step.
            if ((_file == null)
                || (_file.FileInfoResultConvert == null)
                || (!_file.FileInfoResultConvert.Exists))
                return;

            NormalizeTags();
            base.SetTags();
        }

        private void NormalizeTags()
        {
            // Rewrite the tags as ID3 v2.3
            ID3v2Tag tag = ID3v2Tag.ReadTag(_file.FileInfoResultConvert.FullName);
            // When ReadTag yields no tag, the file is left as is; otherwise the tag is written
            // back to the same file in place.
            if (tag != null)
                tag.WriteTag(_file.FileInfoResultConvert.FullName, ID3Versions.V2_3);
        }
    }

}
