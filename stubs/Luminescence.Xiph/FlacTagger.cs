// Replacement for Luminescence.Xiph, which no registry serves here: reads a FLAC file's Vorbis comment through TagLibSharp.
using TagLib.Ogg;

namespace Luminescence.Xiph
{
    public class FlacTagger
    {
        private readonly XiphComment _comment;

        public FlacTagger(string path)
        {
            using (var file = new TagLib.Flac.File(path, TagLib.ReadStyle.None))
                _comment = file.GetTag(TagLib.TagTypes.Xiph, false) as XiphComment;
        }

        /// <summary>The values of the Vorbis comment field name, or null when the file has none.</summary>
        public string[] this[string name]
        {
            get
            {
                string[] values = _comment == null ? null : _comment.GetField(name);
                return values == null || values.Length == 0 ? null : values;
            }
        }
    }
}
