/*
 * Exercises the internal CTMFlac and CTMMp3 types through reflection, on audio that ffmpeg
 * generates in a temporary folder made for each test instance. MakeAlbum builds a tagged FLAC
 * whose cue sheet is either embedded or written beside it. CollectTrackInfoFromCue has to run
 * first, because it fills the track names and start times. The tagging test then sets the private
 * fields _inputFlacFile and _outFiles, which AttachTags reads. AudioTagData's static Artist and
 * Album are set by one case and cleared in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Sytemex.Converter.UI.Model;
using Xunit;

namespace Sytemex.Converter.Tests
{
    /// <summary>FLAC albums split by their cue sheet and tagged per track (CTMFlac).</summary>
    public class AudioTests : IDisposable
    {
        /// <summary>
        /// Times are minutes:seconds:frames. Track 2 has both INDEX 00 and INDEX 01, so the test
        /// checks which index is chosen. Track 3's 00:03:74 must give 3000000 even though it is
        /// nearly four seconds.
        /// </summary>
        private const string Cue = "TITLE \"Album\"\r\nFILE \"album.flac\" WAVE\r\n  TRACK 01 AUDIO\r\n    TITLE \"One\"\r\n    INDEX 01 00:00:00\r\n"
            + "  TRACK 02 AUDIO\r\n    TITLE \"Two\"\r\n    INDEX 00 00:01:10\r\n    INDEX 01 00:02:40\r\n"
            + "  TRACK 03 AUDIO\r\n    TITLE \"Three\"\r\n    INDEX 01 00:03:74\r\n";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and file
        /// names such as album.flac never clash.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "audio-" + Guid.NewGuid().ToString("N"));

        public AudioTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // AudioTagData is static, so without this the collection's Artist and Album from one
            // case would also tag the tracks of the next case.
            AudioTagData.Clear();
            Directory.Delete(_dir, true);
        }

        // A cue sheet embedded as the CUESHEET tag or beside the file: INDEX 01 is the start (INDEX 00 only
        // when it is the sole entry), frames dropped, in microseconds.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FlacAlbumTracksComeFromItsCueSheet(bool embedded)
        {
            string flac = MakeAlbum(embedded);
            object ctm = NewCtmFlac();

            Call(ctm, "CollectTrackInfoFromCue", flac);

            Assert.Equal(new[] { "One", "Two", "Three" }, Field<List<string>>(ctm, "_trackNames"));
            // Track 2's INDEX 01 00:02:40 gives 2 s with the frames dropped, which is 2000000 µs.
            Assert.Equal(new long[] { 0, 2000000, 3000000 }, Field<List<long>>(ctm, "_trackStartTimes"));
        }

        // Each track gets its number and cue title over the album's own tags, or the collection's when one is made,
        // also when TagLib cannot read the source (an .ac3).
        [Theory]
        [InlineData(false, "album.flac", "Band", null)]
        [InlineData(true, "album.flac", "Artist", "Best Of")]
        [InlineData(true, "src.ac3", "Artist", "Best Of")]
        public void FlacAlbumTracksAreTaggedWithNumberAndTitle(bool collection, string source, string performer, string album)
        {
            if (collection)
            {
                AudioTagData.Artist = "Artist";
                AudioTagData.Album = "Best Of";
            }
            string flac = MakeAlbum(true);
            // There are two outputs against three cue tracks. Output i is expected to get cue
            // track i + 1.
            var tracks = new List<string> { Ffmpeg("one.mp3"), Ffmpeg("two.mp3") };
            object ctm = NewCtmFlac();
            Call(ctm, "CollectTrackInfoFromCue", flac);
            // The source is either the tagged album itself or a separate .ac3. Without a
            // collection, the expected performer is the album's own ARTIST ("Band") from
            // MakeAlbum.
            SetField(ctm, "_inputFlacFile", source == "album.flac" ? flac : Ffmpeg(source));
            SetField(ctm, "_outFiles", tracks);

            Call(ctm, "AttachTags");

            for (int i = 0; i < tracks.Count; i++)
                using (var file = TagLib.File.Create(tracks[i]))
                {
                    Assert.Equal((uint) (i + 1), file.Tag.Track);
                    Assert.Equal(i == 0 ? "One" : "Two", file.Tag.Title);
                    Assert.Equal(performer, file.Tag.FirstPerformer);
                    // Album is null when no collection is set, because MakeAlbum writes no album
                    // tag.
                    Assert.Equal(album, file.Tag.Album);
                }
        }

        // An MP3 output's ID3 tag is rewritten as version 2.3 and keeps its frames.
        [Fact]
        public void Mp3OutputTagBecomesVersion23WithItsFrames()
        {
            string mp3 = Ffmpeg("one.mp3");
            using (var file = TagLib.File.Create(mp3))
            {
                // A title is saved first, so the test can show that this frame survives the
                // rewrite to 2.3.
                file.Tag.Title = "Kept";
                file.Save();
            }
            // The MP3 is attached as the result file of an .ac3 source, and SetTags is then
            // checked against that MP3.
            var source = new FileForConvert(new FileInfo(Ffmpeg("src.ac3"))) { FileInfoResultConvert = new FileInfo(mp3) };
            // Passing true as the second argument lets Activator use a non-public constructor.
            object ctm = Activator.CreateInstance(typeof(AudioTagData).Assembly.GetType("Sytemex.Converter.UI.Model.CTMMp3"), true);
            SetField(ctm, "_file", source);

            ctm.GetType().GetMethod("SetTags", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ctm, null);

            using (var file = TagLib.File.Create(mp3))
            {
                // The Id3v2 tag is fetched explicitly so that its Version can be read.
                var tag = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2);
                Assert.Equal("Kept", tag.Title);
                Assert.Equal(3, tag.Version);
            }
        }

        /// <summary>
        /// Encodes a 5-second sine as FLAC and sets ARTIST in its Xiph comment. The cue sheet goes
        /// either into the CUESHEET field or into album.cue next to the FLAC.
        /// </summary>
        private string MakeAlbum(bool embedded)
        {
            string flac = Ffmpeg("album.flac");
            using (var file = new TagLib.Flac.File(flac))
            {
                var comment = (TagLib.Ogg.XiphComment) file.GetTag(TagLib.TagTypes.Xiph, true);
                comment.SetField("ARTIST", "Band");
                if (embedded)
                    comment.SetField("CUESHEET", Cue);
                file.Save();
            }
            if (!embedded)
                File.WriteAllText(Path.ChangeExtension(flac, ".cue"), Cue);
            return flac;
        }

        /// <summary>
        /// Generates a 5-second sine into the test folder, with the container and codec picked by
        /// ffmpeg from the name's extension. ffmpeg is started by name, so it must be on the search
        /// path.
        /// </summary>
        private string Ffmpeg(string name)
        {
            string output = Path.Combine(_dir, name);
            using (var process = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -f lavfi -i sine=d=5 \"" + output + "\"") { UseShellExecute = false }))
                process.WaitForExit();
            return output;
        }

        /// <summary>
        /// Looks up the internal type by full name in the assembly that holds AudioTagData.
        /// </summary>
        private static object NewCtmFlac()
        {
            return Activator.CreateInstance(typeof(AudioTagData).Assembly.GetType("Sytemex.Converter.UI.Model.CTMFlac"), true);
        }

        /// <summary>
        /// Only non-public instance methods are found, so a wrong name gives a
        /// NullReferenceException instead of a missing-member error.
        /// </summary>
        private static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>
        /// Same lookup rule as Call, applied to private instance fields. The cast throws if T does
        /// not match the field's runtime type.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            return (T) target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
