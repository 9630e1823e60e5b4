/*
 * Tests for Check.GetInformation, which reads an information file named by the
 * "applicationinformationurl" setting and acts on its Banner entries. The tests cover deleting
 * listed files from the banner folder, downloading listed URLs into it, ignoring paths that lead
 * out of that folder, and doing nothing when network access is off. The constructor writes every
 * setting the tests rely on. Dispose deletes those settings from the user store and removes the
 * temp folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;
using EasyLink.Information;
using EasyLink.Network;
using Xunit;

namespace EasyLink.Tests
{
    // Check and the settings it reads are shared state, so these tests run one at a time.
    [Collection("Settings")]
    public class NetworkCheckTests : IDisposable
    {
        /// <summary>
        /// Lists every setting these tests write, so Dispose can remove them all through
        /// SettingsTests.DeleteUserValues.
        /// </summary>
        static readonly string[] keys = { "applicationinformationurl", "bannerdir", "nonetworkaccess", "nosearchbanner", "language" };
        readonly string dir = Path.Combine(Path.GetTempPath(), "el_check_" + Guid.NewGuid().ToString("N"));
        readonly string bannerDir;

        public NetworkCheckTests()
        {
            // Must run before the Info.set calls below, because registry access needs
            // PROCESSOR_ARCHITECTURE to be set.
            TestEnvironment.Prepare();
            bannerDir = Path.Combine(dir, "banner");
            Directory.CreateDirectory(bannerDir);
            Info.set("bannerdir", bannerDir);
            // "No" for both switches lets the check act. The last test turns network access off
            // with "yes".
            Info.set("nonetworkaccess", "No");
            Info.set("nosearchbanner", "No");
            Info.set("language", "en-GB");
        }

        public void Dispose()
        {
            SettingsTests.DeleteUserValues(keys);
            Directory.Delete(dir, true);
        }

        // Writes the information file on this machine and points the program's setting at it.
        void InformationFile(string banner)
        {
            string file = Path.Combine(dir, "information.xml");
            // The banner argument is spliced in raw, so callers pass their Remove and Download
            // elements as XML text.
            File.WriteAllText(file, "<Information><Common><Banner>" + banner + "</Banner></Common></Information>");
            // A local file path serves as the URL, so the information file itself needs no server.
            Info.set("applicationinformationurl", file);
        }

        [Fact]
        public void GetInformationRemovesAndDownloadsBannersListedInTheInformationFile()
        {
            File.WriteAllText(Path.Combine(bannerDir, "old.png"), "x");
            using (HttpListener server = new HttpListener())
            {
                // A random port in 18000–19999 lowers the chance of clashing with another listener
                // or a previous run.
                int port = 18000 + new Random().Next(2000);
                string prefix = "http://127.0.0.1:" + port + "/";
                server.Prefixes.Add(prefix);
                server.Start();
                // Serves a single request: whatever path is asked for, it answers with a 2×2 PNG
                // and closes the response.
                server.BeginGetContext(ar =>
                {
                    HttpListenerContext c = server.EndGetContext(ar);
                    using (Bitmap b = new Bitmap(2, 2)) b.Save(c.Response.OutputStream, ImageFormat.Png);
                    c.Response.Close();
                }, null);
                InformationFile("<Remove>old.png</Remove><Download>" + prefix + "new.png</Download>");

                Check.GetInformation(false, false, false, false, true);

                string fetched = Path.Combine(bannerDir, "new.png");
                // Allows for the download finishing after GetInformation returns. It polls up to
                // 100 times at 100 ms, then waits a further 200 ms so the write is done before the
                // image is opened.
                for (int i = 0; i < 100 && !File.Exists(fetched); i++) Thread.Sleep(100);
                Thread.Sleep(200);
                Assert.True(Check.foundBanner);
                Assert.False(File.Exists(Path.Combine(bannerDir, "old.png")));
                // Reading the width proves the saved file is the served PNG, not just a file with
                // that name.
                using (Image img = Image.FromFile(fetched)) Assert.Equal(2, img.Width);
            }
        }

        [Fact]
        public void GetInformationRemovesNothingOutsideTheBannerFolder()
        {
            string outside = Path.Combine(dir, "outside.png");
            File.WriteAllText(outside, "x");
            // The relative path points from the banner folder up to the test folder; the file
            // there must survive.
            InformationFile("<Remove>../outside.png</Remove>");

            Check.GetInformation(false, false, false, false, true);

            Assert.True(File.Exists(outside));
        }

        [Fact]
        public void GetInformationDoesNothingWhenNetworkAccessIsOff()
        {
            string banner = Path.Combine(bannerDir, "old.png");
            File.WriteAllText(banner, "x");
            InformationFile("<Remove>old.png</Remove>");
            // Set after the constructor's "No", so the listed removal must not happen.
            Info.set("nonetworkaccess", "yes");

            Check.GetInformation(false, false, false, false, true);

            Assert.True(File.Exists(banner));
        }
    }
}
