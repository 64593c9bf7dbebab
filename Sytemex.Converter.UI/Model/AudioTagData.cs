/*
 * Holds one shared set of album tags for all callers and derives from it whether converted tracks
 * form a collection.
 */
namespace Sytemex.Converter.UI.Model
{
    public static class AudioTagData
    {
        public static string Artist { get; set; }
        public static string Album { get; set; }
        public static string AlbumPerformer { get; set; }
        public static string Genre { get; set; }
        public static string PicturePath { get; set; }
        public static string Comment { get; set; }

        public static bool IsCreatePlaylist { get; set; }

        /// <summary>
        /// Text properties start null until Clear runs; only the playlist flag gets a default.
        /// </summary>
        static AudioTagData ()
        {
            IsCreatePlaylist = true;
        }

        public static void Clear ()
        {
            Artist = string.Empty;
            Album = string.Empty;
            AlbumPerformer = string.Empty;
            Genre = string.Empty;
            PicturePath = string.Empty;
            Comment = string.Empty;

            IsCreatePlaylist = true;
        }

        public static bool IsCreatingCollection ()
        {
            // Artist and Album must both be non-empty and the flag true; Artist set with Album
            // null gives false.
            return !string.IsNullOrEmpty(Artist) && !string.IsNullOrEmpty(Album) && IsCreatePlaylist;
        }
    }
}
