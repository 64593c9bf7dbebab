/*
 * Checks that the program's logger writes each level with its prefix and exception chain, and that
 * saved Config settings are read by a freshly built instance. Each test gets its own Logger,
 * created through its non-public constructor on a new temporary folder, and Dispose releases it
 * and deletes that folder. The log tests write a message carrying a new GUID, read the whole log
 * back, and find their line by that mark. The "Config" collection keeps xUnit from running these
 * tests in parallel with other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.Utils;
using Xunit;

namespace Sytemex.Converter.Tests
{
    /// <summary>The application log and the settings the next start reads (Config).</summary>
    [Collection("Config")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// The trailing separator lets ReadLog append the file name with plain concatenation.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly Logger _logger;

        public StartTests()
        {
            // The program's own logger, on a folder of the test's (Logger.Instance uses the program's log folder).
            Directory.CreateDirectory(_dir);
            // The NonPublic flag is what lets Activator reach the constructor that takes the
            // folder path.
            _logger = (Logger)Activator.CreateInstance(typeof(Logger), BindingFlags.NonPublic | BindingFlags.Instance,
                                                       null, new object[] { _dir }, null);
        }

        public void Dispose()
        {
            // The logger is released before its folder is deleted recursively.
            _logger.Dispose();
            Directory.Delete(_dir, true);
        }

        private string ReadLog()
        {
            // FileShare.ReadWrite lets this read open the file even while the logger still holds
            // it open for writing.
            using (var stream = new FileStream(_dir + "LogSytemexConverter.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void LoggedErrorWithExceptionLandsInTheLogFile()
        {
            string mark = Guid.NewGuid().ToString("N");
            _logger.WriteError("StartTests.Proc", "failed " + mark,
                                       new InvalidOperationException("cause " + mark, new IOException("disk")));

            string[] lines = ReadLog().Split('\n');
            int at = Array.FindIndex(lines, l => l.Contains("failed " + mark));
            Assert.True(at >= 0);
            Assert.StartsWith("ERROR >>> ", lines[at]);
            Assert.Contains("StartTests.Proc: failed " + mark, lines[at]);
            // The outer exception is expected on the next line and the inner one two lines below
            // that; the line in between is not checked.
            Assert.Contains("Exception: System.InvalidOperationException - cause " + mark, lines[at + 1]);
            Assert.Contains("System.IO.IOException - disk", lines[at + 3]);
        }

        /// <summary>
        /// Each prefix is ten characters wide: ten spaces for info, the same width as "warning &gt;
        /// " and "ERROR &gt;&gt;&gt; ".
        /// </summary>
        [Theory]
        [InlineData(true, "          ")]
        [InlineData(false, "warning > ")]
        public void InfoAndWarningAreWrittenWithTheirPrefix(bool info, string prefix)
        {
            string text = "level " + Guid.NewGuid().ToString("N");
            if (info)
                _logger.WriteInfo("StartTests", "{0} of {1}", text, 3);
            else
                _logger.WriteWarning("StartTests", text + " of 3");

            // Single also asserts that exactly one line holds the mark. Both branches produce
            // "<mark> of 3", since the info call formats 3 into "{1}".
            string line = ReadLog().Split('\n').Single(l => l.Contains(text));
            Assert.StartsWith(prefix, line);
            Assert.Contains("StartTests: " + text + " of 3", line);
        }

        [Fact]
        public void SavedSettingsAreReadByTheNextInstance()
        {
            FieldInfo instance = typeof(Config).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            Config config = Config.Instance;
            string language = config.ActiveLanguage, skin = config.CurrentSkinFileName;
            bool checkUpdates = config.CheckUpdates;
            try
            {
                config.ActiveLanguage = "de";
                config.CurrentSkinFileName = "Dark";
                config.CheckUpdates = !checkUpdates;
                config.Save();

                // Clearing the static _instance field makes the next Config.Instance read build a
                // new object, which the asserts then expect to carry the saved values.
                instance.SetValue(null, null);
                Config next = Config.Instance;
                Assert.NotSame(config, next);
                Assert.Equal("de", next.ActiveLanguage);
                Assert.Equal("Dark", next.CurrentSkinFileName);
                Assert.Equal(!checkUpdates, next.CheckUpdates);
            }
            finally
            {
                // The original values are saved again and the original object is put back in
                // _instance, even if an assert fails.
                config.ActiveLanguage = language;
                config.CurrentSkinFileName = skin;
                config.CheckUpdates = checkUpdates;
                config.Save();
                instance.SetValue(null, config);
            }
        }
    }
}
