/*
 * Base for UI skins that merge WPF resource dictionaries into the application's resources.
 * Subclasses fill the shared static Resources collection in LoadResources. Load calls
 * LoadResources only while that collection is empty, then merges every dictionary into
 * Application.Current.Resources. Unload removes those dictionaries and clears the collection.
 * Because the collection is static, all skins share one loaded set, so Unload must run before
 * another skin's Load has any effect.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Sytemex.Converter.UI.Skins
{
	public abstract class Skin
	{
		#region Static Fields

		private static Collection<ResourceDictionary> _resources = new Collection<ResourceDictionary>();
		/// <summary>
		/// A null-object skin with no resources, named "Noname" through the private constructor.
		/// Only a nested class such as NullSkin can reach that private constructor and so derive
		/// from Skin this way.
		/// </summary>
		public static readonly Skin Null = new NullSkin ();
		#endregion Static Fields

		#region Instance Fields

		private string _name;

		#endregion Instance Fields

		#region Private Interface

		sealed class NullSkin : Skin
		{
			#region Protected Instance Methods

			protected override void LoadResources ()
			{
			}

			#endregion Protected Instance Methods
		}

		#endregion Private Interface

		#region Private Constructors

		private Skin ()
		{
			this._name = "Noname";
		}

        #endregion Private Constructors

        #region Protected Constructors

		protected Skin(string name)
		{
			this._name = name;
		}

		#endregion Protected Constructors

		#region Public Instance Properties

		public string Name
		{
			get { return this._name; }
		}

		#endregion Public Instance Properties

		#region Protected Static Properties

		protected static Collection<ResourceDictionary> Resources
		{
			get { return Skin._resources; }
		}

		#endregion Protected Static Properties

		#region Private Static Properties

		private static bool ResourcesAlreadyLoaded
		{
			get { return Skin.Resources.Count > 0; }
		}

		#endregion Private Static Properties

		#region Public Instance Methods

		public virtual void Load ()
		{
			if (Skin.ResourcesAlreadyLoaded)
				return;

			this.LoadResources ();

			foreach (ResourceDictionary dictionary in Skin.Resources)
				Application.Current.Resources.MergedDictionaries.Add (dictionary);
		}

		public virtual void Unload ()
		{
			foreach (ResourceDictionary dictionary in Skin.Resources)
				Application.Current.Resources.MergedDictionaries.Remove (dictionary);

			Skin.Resources.Clear ();
		}

		#endregion Public Instance Methods

		#region Protected Instance Methods

		protected abstract void LoadResources ();

		#endregion Protected Instance Methods
	}
}
