/*
 * Describes one selectable UI language: display names, ISO code, culture name and a derived flag
 * image path, with equality based on Name alone.
 */
namespace Sytemex.Converter.UI.Model
{
	public class LanguageTemplate
	{
		#region Properties
		public bool IsFirst { get; set; }
		public bool IsLast { get; set; }
		public string Name { get; set; }
		public string NativeName { get; set; }
		public string ISOCode { get; set; }
		public string Culture { get; set; }

		/// <summary>
		/// Built from ISOCode, so ISOCode "de" gives "../Resources/Images/language/de.png"; a null
		/// ISOCode yields ".../language/.png".
		/// </summary>
		public string ImagePath
		{
			get
			{
				return "../Resources/Images/language/" + ISOCode + ".png";
			}
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// Only Name is compared, so two templates with different ISOCode or Culture but the same
		/// Name are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			LanguageTemplate lang = obj as LanguageTemplate;
			if (lang == null)
				return false;

			return Name == lang.Name;
		}

		/// <summary>
		/// Name and NativeName both receive the same argument; Name can be changed afterwards
		/// through its public setter.
		/// </summary>
		public LanguageTemplate(string nativename, string isocode, string cult)
		{
			Name = nativename;
			NativeName = nativename;
			ISOCode = isocode;
			Culture = cult;
		}

		/// <summary>
		/// Hashes the Name, as Equals compares it, so equal templates hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return Name == null ? 0 : Name.GetHashCode();
		}
		#endregion Methods
	}
}
