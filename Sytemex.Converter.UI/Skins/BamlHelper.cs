using System;
using System.Windows.Baml2006;
using System.Windows.Markup;
using System.IO;
using System.Reflection;

namespace Sytemex.Converter.UI.Skins
{
  public static class BamlHelper
  {
    /// <summary>
    /// Reads the compiled XAML through WPF's public BAML reader; types that the BAML names in its
    /// own assembly resolve against localAssembly.
    /// </summary>
    public static TRoot LoadBaml<TRoot>(Stream stream, Assembly localAssembly)
    {
      var reader = new Baml2006Reader(stream, new System.Xaml.XamlReaderSettings { LocalAssembly = localAssembly });
      return (TRoot)XamlReader.Load(reader);
    }
  }
}
