/*
 * Loads a skin assembly by name and collects the .baml entries found in its embedded .resources
 * tables, returning them as streams. An optional entry name narrows the result to that one entry,
 * compared case-insensitively. Deriving from MarshalByRefObject lets callers use it through a
 * proxy from another application domain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Collections;

namespace Sytemex.Converter.UI.Skins
{
  public class SkinBamlResolver : MarshalByRefObject
  {
    public IEnumerable<Stream> GetSkinBamlStreams(AssemblyName skinAssemblyName)
    {
      // An empty name makes IsRelevantResource accept every BAML entry.
      return GetSkinBamlStreams(skinAssemblyName, string.Empty);
    }

    public IEnumerable<Stream> GetSkinBamlStreams(AssemblyName skinAssemblyName, string bamlResourceName)
    {
      var bamlStreams = new List<Stream>();
      // Load failures on the assembly name propagate to the caller.
      var assembly = Assembly.Load(skinAssemblyName);

      // Get resources from the skin assembly
      var manifestResourceNames = assembly.GetManifestResourceNames();
      foreach (var resourceName in manifestResourceNames)
      {
        var manifestResourceInfo = assembly.GetManifestResourceInfo(resourceName);
        // Resources linked from another assembly have no stream in this one, and only .resources
        // tables can hold .baml entries, so the rest are skipped.
        if (manifestResourceInfo.ResourceLocation == ResourceLocation.ContainedInAnotherAssembly ||
            !resourceName.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
        {
          continue;
        }

        var manifestResourceStream = assembly.GetManifestResourceStream(resourceName);
        using (var reader = new ResourceReader(manifestResourceStream))
        {
          foreach (DictionaryEntry entry in reader)
          {
            if (IsRelevantResource(entry, bamlResourceName))
            {
              bamlStreams.Add(entry.Value as Stream);
            }
          }
        }
      }
      return bamlStreams;
    }

    private static bool IsRelevantResource(DictionaryEntry entry, string resourceName)
    {
      var name = entry.Key as string;
      var extension = Path.GetExtension(name);
      // For example, key "themes/dark.baml" matches when resourceName is empty or
      // "Themes/Dark.baml", but "themes/dark.xaml" never matches. A key that is not a string gives
      // a null extension, so it is rejected.
      return 
        string.Compare(extension, ".baml", StringComparison.OrdinalIgnoreCase) == 0 && 
        entry.Value is Stream &&
        (string.IsNullOrEmpty(resourceName) || string.Compare(resourceName, name, StringComparison.OrdinalIgnoreCase) == 0);
    }
  }
}
