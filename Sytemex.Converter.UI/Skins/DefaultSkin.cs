/*
 * A concrete skin named "Default" whose LoadResources adds no dictionaries to the shared skin
 * resource collection.
 */
namespace Sytemex.Converter.UI.Skins
{
	public class DefaultSkin : Skin
	{
		#region Constructors
		public DefaultSkin ()
			: base ("Default")
		{
		}
		#endregion Constructors

		#region Protected Instance Methods

		protected override void LoadResources()
		{
		}

		#endregion Protected Instance Methods
	}
}
