/*
 * Ogg output profile on top of CTMAudioDefault: it limits bitrates, sample rates and channels,
 * then sets libvorbis after the base options are applied.
 */
using System;
using CAVEditLib;
using TagLib;

namespace Sytemex.Converter.UI.Model
{
	internal class CTMOgg : CTMAudioDefault
	{
		protected override int MaxChannelCount
		{
			get { return 255; }
		}
		
		protected override int[] SupportedBitrates
		{
			get {return new int[] { 64000, 80000, 96000, 112000, 128000, 144000, 160000, 192000, 224000, 256000, 320000 };}
		}
		
		protected override int[] SupportedSampleRates
		{
			get {return new int[] {8000, 11025, 12000, 16000, 22050, 24000, 32000, 44100, 48000};}
		}
		
		internal override void SetOutputOptions(ICAVConverter converter, OutputVideoOptions options)
		{
			base.SetOutputOptions(converter, options);
			converter.OutputOptions.AudioCodec = "libvorbis";
			// A one-channel request becomes two channels; other counts pass through.
			if (converter.OutputOptions.AudioChannels == 1)
				converter.OutputOptions.AudioChannels = 2;
		}
		
		/// <summary>
		/// Left empty, so no picture is written into the tag.
		/// </summary>
		protected override void SetPicture(Tag info)
		{
		}
	}
}
