/*
 * Supplies a fixed set of video frame rate choices, including an "Auto" entry with value -1. The
 * private constructor means the only instances are the ones created here. VideoFrameRates builds
 * the list on first access and wraps it read-only, and VideoFrameRateAuto returns the same object
 * as the first list entry. Reference comparison against VideoFrameRateAuto therefore identifies
 * the automatic choice.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sytemex.Converter.UI.Model
{
	public class VideoFrameRate
	{
		#region Fields
		private static VideoFrameRate _videoFrameRateAuto = new VideoFrameRate("Auto", -1);
		private static List<VideoFrameRate> _lstVideoFrameRates = null;

		private static ReadOnlyCollection<VideoFrameRate> _videoFrameRateCollections = null;

		#endregion Fields

		#region Properties
		internal int FrameRate { get; private set; }

		public string FrameRateString { get; private set; }

		private VideoFrameRate(string strFrameRate, int frameRate)
		{
			FrameRate = frameRate;
			FrameRateString = strFrameRate;
		}

		public static ReadOnlyCollection<VideoFrameRate> VideoFrameRates
		{
			get
			{
				// Built once on first read; later reads return the same wrapper over the same
				// list.
				if (_videoFrameRateCollections == null)
				{
					_lstVideoFrameRates = GetCollection();
					_videoFrameRateCollections = new ReadOnlyCollection<VideoFrameRate>(_lstVideoFrameRates);
				}
				return _videoFrameRateCollections;
			}
		}

		private static List<VideoFrameRate> GetCollection()
		{
			// The Auto instance is reused rather than recreated, keeping it identical to what
			// VideoFrameRateAuto returns.
			return new List<VideoFrameRate>
			       	{
			       		_videoFrameRateAuto,
			       		new VideoFrameRate("10 fps", 10),
			       		new VideoFrameRate("15 fps", 15),
			       		new VideoFrameRate("25 fps", 25),
			       		new VideoFrameRate("30 fps", 30)
			       	};
		}
		#endregion Properties

		#region Methods

		/// <summary>
		/// Returns the label, so string conversion shows "25 fps" rather than the type name.
		/// </summary>
		public override string ToString()
		{
			return FrameRateString;
		}

		public static VideoFrameRate VideoFrameRateAuto
		{
			get
			{
				return _videoFrameRateAuto;
			}
		}
		#endregion Methods
	}
}
