/*
 * Supplies branding strings that switch between audio and video wording according to
 * Config.IsAudio. OptionsProductName and VideoQualityText re-read the flag on every access, while
 * the main-window name and version are cached on their first read.
 */
using System;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.Properties;

namespace Sytemex.Converter.UI
{
	public static class AudioVideoSharedResources
	{
		public static string OptionsProductName
		{
			get
			{
				return Config.IsAudio
					? "Free Audio Converter"
					: Resources.FreeVideoConvertor;
			}
		}

		public static string VideoQualityText
		{
			get { return Config.IsAudio ? "Audio quality" : Resources.FormDeviceSettingsVideoQuality; }
		}

		private static string _mainWindowProductName = string.Empty;
		public static string MainWindowProductName
		{
			get
			{
				// Once a non-empty value is cached, later changes to Config.IsAudio are ignored,
				// and an empty result is recomputed on the next read.
				if (string.IsNullOrEmpty(_mainWindowProductName))
				{
					_mainWindowProductName = Config.IsAudio
						? "Free Audio Converter"
						: Resources.FreeVideoConvertor;
				}
				return _mainWindowProductName;
			}
		}

		private static string _mainWindowProductVersion = string.Empty;
		public static string MainWindowProductVersion
		{
			get
			{
				if (string.IsNullOrEmpty(_mainWindowProductVersion))
				{
					_mainWindowProductVersion = Config.IsAudio
						? "1.0"
						: Resources.ProducrVersion;
				}
				return _mainWindowProductVersion;
			}
		}
	}
}
