using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Sytemex.Converter.UI.Model;
using Xunit;

namespace Sytemex.Converter.Tests
{
    /// <summary>The update check against a listener on 127.0.0.1, and the language lookup.</summary>
    [Collection("Config")]
    public class OptionsTests
    {
        /// <summary>
        /// The first line of each served answer is compared against this version.
        /// </summary>
        private static readonly Version Current = new Version(2, 0, 0, 0);

        [Fact]
        public void NewerVersionIsOfferedAndItsInstallerDownloaded()
        {
            // The answer is a version line followed by a relative installer path. The download
            // must reach this listener, because its bytes are compared with Installer.
            using (UpdateServer server = new UpdateServer("2.1.0.0\r\nfiles/Setup.exe\r\n"))
            {
                // With DateTime.MinValue as the last check, a non-forced check still asks the
                // server.
                WebManager web = new WebManager("en-US", Current, DateTime.MinValue);

                Assert.Equal(UpdateCheckStatus.YourVersionIsOld, web.CheckUpdates(false));
                Assert.Equal(new Version(2, 1, 0, 0), web.NewExeVersion);
                // A check records the current time as the last check.
                Assert.True(DateTime.Now - Config.Instance.LastCheckDateAndTime < TimeSpan.FromMinutes(1));

                Assert.True(web.DownloadNewVersion());
                Assert.Equal(UpdateServer.Installer, File.ReadAllBytes(web.DownloadLocation));
                File.Delete(web.DownloadLocation);
            }
        }

        [Fact]
        public void SameVersionIsLatest()
        {
            // Bare "\n" line endings are accepted as well. This test only checks, so the installer
            // address is never downloaded.
            using (new UpdateServer("2.0.0.0\nhttp://127.0.0.1:1/Setup.exe"))
                Assert.Equal(UpdateCheckStatus.YourVersionIsLatest, new WebManager("en-US", Current, DateTime.MinValue).CheckUpdates(true));
        }

        [Fact]
        public void FailingAddressGivesCheckFailedWithTheException()
        {
            // A null answer makes the update path return 404, which is expected to surface as a
            // WebException.
            using (UpdateServer server = new UpdateServer(null))
            {
                WebManager web = new WebManager("en-US", Current, DateTime.MinValue);

                Assert.Equal(UpdateCheckStatus.CheckFailed, web.CheckUpdates(true));
                Assert.IsType<WebException>(web.LastException);
            }
        }

        [Fact]
        public void WithinADayOnlyAForcedCheckAsks()
        {
            using (UpdateServer server = new UpdateServer("2.1.0.0\nSetup.exe"))
            {
                // The last check is 23 hours ago, within a day. So the unforced check must not
                // send a request, and only the forced one does.
                WebManager web = new WebManager("en-US", Current, DateTime.Now.AddHours(-23));

                Assert.Equal(UpdateCheckStatus.NotChecked, web.CheckUpdates(false));
                Assert.Equal(0, server.Requests);
                Assert.Equal(UpdateCheckStatus.YourVersionIsOld, web.CheckUpdates(true));
                Assert.Equal(1, server.Requests);
            }
        }

        [Theory]
        [InlineData("pt", "pt")]
        [InlineData("de", "en")]
        public void GetLanguageFallsBackToEnglishForUnlistedCodes(string isoCode, string expected)
        {
            // "de" is not listed, so the lookup falls back to English.
            Assert.Equal(expected, Languages.GetLanguage(isoCode).ISOCode);
        }

        /// <summary>Serves the update answer at the update address (404 when null) and an installer at any other path.</summary>
        private sealed class UpdateServer : IDisposable
        {
            internal static readonly byte[] Installer = Encoding.ASCII.GetBytes("MZ installer");
            // The test project's App.config points UpdateAddress at 127.0.0.1.
            private readonly Uri _address = new Uri(ConfigurationManager.AppSettings["UpdateAddress"]);
            private readonly HttpListener _listener = new HttpListener();
            private readonly string _answer;
            private int _requests;

            internal UpdateServer(string answer)
            {
                _answer = answer;
                // The prefix is scheme, host and port plus "/", so every path on that address
                // reaches this listener.
                _listener.Prefixes.Add(_address.GetLeftPart(UriPartial.Authority) + "/");
                _listener.Start();
                // A background thread does not keep the test process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            internal int Requests
            {
                get { return _requests; }
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        // Interlocked is used because the count is read from the test thread.
                        Interlocked.Increment(ref _requests);
                        bool isAnswer = context.Request.Url.AbsolutePath == _address.AbsolutePath;
                        // An update request with a null answer gets an empty body.
                        byte[] body = isAnswer ? (_answer == null ? new byte[0] : Encoding.ASCII.GetBytes(_answer)) : Installer;
                        context.Response.StatusCode = isAnswer && _answer == null ? 404 : 200;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }

            public void Dispose()
            {
                // Closing the listener makes the pending GetContext throw, which ends the serve
                // loop.
                _listener.Close();
            }
        }
    }
}
