using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sytemex.Converter.UI.Model
{
	/// <summary>
	/// The languages offered in the options form: English (the neutral texts) and those whose codes
	/// AppVM.GetCorrectIsoCode maps to a culture.
	/// </summary>
	public static class Languages
	{
		private static readonly ReadOnlyCollection<LanguageTemplate> _languagesList = CreateLanguagesList();

		public static ReadOnlyCollection<LanguageTemplate> LanguagesList
		{
			get { return _languagesList; }
		}

		/// <summary>
		/// A code that is not listed gives English, whose texts the program shows for it.
		/// </summary>
		public static LanguageTemplate GetLanguage(string isoCode)
		{
			foreach (LanguageTemplate language in _languagesList)
			{
				if (String.Equals(language.ISOCode, isoCode, StringComparison.OrdinalIgnoreCase))
					return language;
			}
			return _languagesList[0];
		}

		private static ReadOnlyCollection<LanguageTemplate> CreateLanguagesList()
		{
			List<LanguageTemplate> languages = new List<LanguageTemplate>
			{
				new LanguageTemplate("English", "en", "en-US"),
				new LanguageTemplate("Bosanski", "bs", "bs-Latn-BA"),
				new LanguageTemplate("Português", "pt", "pt-BR"),
				new LanguageTemplate("Srpski", "sr", "sr-Latn-CS"),
				new LanguageTemplate("中文", "zh", "zh-CN")
			};
			languages[0].IsFirst = true;
			languages[languages.Count - 1].IsLast = true;
			return languages.AsReadOnly();
		}
	}
}
