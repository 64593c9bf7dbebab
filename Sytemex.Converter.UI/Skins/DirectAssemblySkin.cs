using System.IO;
using System.Reflection;
using System.Windows;

namespace Sytemex.Converter.UI.Skins
{
	/// <summary>
	/// A skin from a skin assembly on disk: every compiled dictionary (.baml) in it is added to the
	/// skin's resources.
	/// </summary>
	public class DirectAssemblySkin : Skin
	{
		#region Instance Fields

		private readonly string _assemblyPath;

		#endregion Instance Fields

		#region Constructors

		public DirectAssemblySkin (string name, string assemblyPath)
			: base (name)
		{
			this._assemblyPath = assemblyPath;
		}

		#endregion Constructors

		#region Protected Instance Methods

		protected override void LoadResources ()
		{
			AssemblyName assemblyName = AssemblyName.GetAssemblyName (this._assemblyPath);
			Assembly assembly = Assembly.Load (assemblyName);
			foreach (Stream stream in new SkinBamlResolver ().GetSkinBamlStreams (assemblyName))
			{
				ResourceDictionary dictionary = BamlHelper.LoadBaml<object> (stream, assembly) as ResourceDictionary;
				if (dictionary != null)
					Skin.Resources.Add (dictionary);
			}
		}

		#endregion Protected Instance Methods
	}
}
