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
        private readonly TagLib.Id3v2.Tag _frames = new TagLib.Id3v2.Tag();

        /// <summary>The ID3v2 tag of the file at path, or null when it has none or is no MPEG audio.</summary>
        public static ID3v2Tag ReadTag(string path)
        {
            try
            {
                using (var file = File.Create(path))
                {
                    var tag = file.GetTag(TagTypes.Id3v2, false) as TagLib.Id3v2.Tag;
                    if (tag == null)
                        return null;
                    var result = new ID3v2Tag();
                    tag.CopyTo(result._frames, true);
                    return result;
                }
            }
            catch (CorruptFileException)
            {
                // No MPEG audio (e.g. the empty output of a failed conversion): no tag to read.
                return null;
            }
        }

        /// <summary>Writes this tag's frames as the ID3v2 tag of the file at path, in the given version.</summary>
        public void WriteTag(string path, ID3Versions version)
        {
            using (var file = File.Create(path))
            {
                var tag = (TagLib.Id3v2.Tag) file.GetTag(TagTypes.Id3v2, true);
                tag.Clear();
                _frames.CopyTo(tag, true);
                tag.Version = (byte) version;
                file.Save();
            }
        }
    }
}
