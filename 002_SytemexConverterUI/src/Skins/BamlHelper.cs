using System;
using System.Windows.Markup;
using System.IO;
using System.Reflection;

namespace Sytemex.Converter.UI.Skins
{
  public static class BamlHelper
  {
    private static readonly MethodInfo _methodLoadBaml;

    /// <summary>
    /// Looks up the non-public static XamlReader.LoadBaml once by reflection, so each load skips
    /// the lookup.
    /// </summary>
    static BamlHelper()
    {
      var type = typeof(XamlReader);
      _methodLoadBaml = type.GetMethod("LoadBaml", BindingFlags.Static | BindingFlags.NonPublic);
    }

    public static TRoot LoadBaml<TRoot>(Stream stream)
    {
      var context = new ParserContext();
      // Argument order is stream, parser context, parent, close-stream flag.
      var parameters = new object[] { stream, context, null, false };
      var root = _methodLoadBaml.Invoke(null, parameters);
      return (TRoot)root;
    }
  }
}
