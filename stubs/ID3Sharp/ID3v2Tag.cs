// Replacement for ID3Sharp, which no registry serves here: the members the project calls, on TagLibSharp.
using TagLib;

namespace ID3Sharp
{
    public enum ID3Versions
    {
        V2_3 = 3
    }

    public class ID3v2Tag
    {
        /// <summary>Rewrites the ID3v2 tag of the file at path in the given version, keeping its frames.</summary>
        public void WriteTag(string path, ID3Versions version)
        {
            try
            {
                using (var file = File.Create(path))
                {
                    var tag = file.GetTag(TagTypes.Id3v2, true) as TagLib.Id3v2.Tag;
                    if (tag == null)
                        return;
                    tag.Version = (byte) version;
                    file.Save();
                }
            }
            catch (CorruptFileException)
            {
                // No MPEG audio (e.g. the empty output of a failed conversion): nothing to rewrite.
            }
        }
    }
}
