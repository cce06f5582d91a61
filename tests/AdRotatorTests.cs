/*
 * Tests AdRotator against an HTTP server on a free local port, started for each test instance.
 * Rotator writes an ad list to a temporary file, with SERVER/ replaced by the server's base URL,
 * and builds an AdRotator from that path. The tests check that GetAd passes over unusable ads,
 * that a list whose images all fail throws WebException, that the single-ad list throws
 * ArgumentException on construction, and that Rotate leads to the next ad.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CrossTalkEVP.Tests
{
    // Serves /N.png as a PNG N pixels wide and answers 404 to anything else.
    public class AdRotatorTests : IDisposable
    {
        private HttpListener listener = new HttpListener();
        private string server;

        public AdRotatorTests()
        {
            // Binding to port 0 lets the system pick a free port, which is released and then taken
            // by the HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.server = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.listener.Prefixes.Add(this.server);
            this.listener.Start();
            // A background thread, so a GetContext still blocked at the end does not keep the test
            // process alive.
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (this.listener.IsListening)
                {
                    HttpListenerContext context = this.listener.GetContext();
                    int width;
                    // The file name without its extension is parsed, so /9.png gives a 9 by 1
                    // image while /missing.png or /a.png fail the parse and get 404.
                    if (int.TryParse(Path.GetFileNameWithoutExtension(context.Request.Url.AbsolutePath), out width))
                    {
                        using (Bitmap bitmap = new Bitmap(width, 1))
                        using (MemoryStream png = new MemoryStream())
                        {
                            bitmap.Save(png, ImageFormat.Png);
                            context.Response.OutputStream.Write(png.ToArray(), 0, (int)png.Length);
                        }
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was closed.
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private AdRotator Rotator(string ads, int delayMS)
        {
            string path = Path.GetTempFileName();
            // The ads are wrapped in an <ads> root element.
            File.WriteAllText(path, "<ads>" + ads.Replace("SERVER/", this.server) + "</ads>");
            return new AdRotator(path, delayMS);
        }

        [Fact]
        public void GetAdSkipsBrokenImages()
        {
            AdRotator rotator = Rotator("<ad><img>SERVER/9.png</img></ad>"
                + "<ad><img>SERVER/missing.png</img><dest>SERVER/one</dest></ad>"
                + "<ad><dest>\"SERVER/two\"</dest><img>\"SERVER/2.png\"</img></ad>", 10000);
            // The first ad has no dest and the second's image returns 404, so the third is
            // expected, with the quotes around its values removed.
            Ad ad = rotator.GetAd();
            Assert.Equal(2, ad.Image.Width);
            Assert.Equal(this.server + "two", ad.DestinationUrl);
        }

        [Fact]
        public void BrokenListsAndImagesThrow()
        {
            AdRotator rotator = Rotator("<ad><img>SERVER/a.png</img><dest>d</dest></ad><ad><img>SERVER/b.png</img><dest>d</dest></ad>", 10000);
            // Both a.png and b.png get 404, so no ad has a usable image.
            Assert.Throws<WebException>(() => rotator.GetAd());
            Assert.Throws<ArgumentException>(() => Rotator("<ad><img>SERVER/1.png</img></ad>", 10000));
        }

        [Fact]
        public void RotateShowsTheNextAd()
        {
            // A 50 ms delay makes Rotate fire soon after construction.
            AdRotator rotator = Rotator("<ad><img>SERVER/1.png</img><dest>d</dest></ad><ad><img>SERVER/2.png</img><dest>d</dest></ad>", 50);
            Assert.Equal(1, rotator.GetAd().Image.Width);
            Ad rotated = null;
            // The timer runs on after this test, so only the first Rotate fetches.
            rotator.Rotate += delegate { rotated = rotated ?? rotator.GetAd(); };
            Stopwatch watch = Stopwatch.StartNew();
            // Messages are pumped while waiting, up to 10 seconds; on timeout rotated stays null
            // and the assertion below fails.
            while (rotated == null && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The first GetAd gave the 1-pixel image, so the next one is expected to give the
            // 2-pixel image.
            Assert.Equal(2, rotated.Image.Width);
        }
    }
}
