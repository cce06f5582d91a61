/*
 * Reads pairs of image and destination URLs from an XML source, then cycles an index through them
 * on a Windows Forms timer. Each tick advances the index, wrapping to zero, and raises Rotate. A
 * handler can then call GetAd, which downloads the image at the current index and skips entries
 * that fail. Rotation starts as soon as the constructor returns.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CrossTalkEVP
{
    public class AdRotator
    {
        protected virtual void OnRotate(EventArgs e)
        {
            if (Rotate != null)
            {
                Rotate(this, e);
            }
        }

        public event EventHandler Rotate;

        private string url;
        private int delayMS;
        private List<string> imageUrls;
        private Dictionary<string, string> destinationUrls;

        private Timer timer;
        private int currentImage;

        /// <summary>
        /// delayMS becomes the timer interval in milliseconds; a Windows Forms timer delivers its
        /// ticks through the UI thread's message loop.
        /// </summary>
        public AdRotator(string url, int delayMS)
        {
            this.url = url;
            this.delayMS = delayMS;

            this.destinationUrls = new Dictionary<string, string>();

            LoadXML(this.url);

            // A source that parses but yields no complete img/dest pair ends here; read or parse
            // errors escape LoadXML directly instead.
            if (this.imageUrls.Count < 1)
            {
                throw new ArgumentException("Unable to locate a valid XML file.");
            }

            this.timer = new Timer();
            this.timer.Interval = this.delayMS;
            this.timer.Tick += new EventHandler(timer_Tick);

            this.currentImage = 0;
            this.timer.Start();
        }

        public Ad GetAd()
        {
            int numFails = 0;

            Ad ad = null;
            // Each failure moves the index to the next entry, wrapping, and retries. Once failures
            // equal the entry count, the last exception is rethrown. With three entries and the
            // index at 2, failures at 2, 0 and 1 make numFails 3 and throw. On success the index
            // stays on the entry that worked.
            while (ad == null)
            {
                try
                {
                    string imageUrl = this.imageUrls[this.currentImage];
                    ad = new Ad(imageUrl, this.destinationUrls[imageUrl]);
                }
                catch (Exception ex)
                {
                    numFails++;
                    if (numFails >= this.imageUrls.Count)
                    {
                        throw ex;
                    }

                    this.currentImage++;
                    if (this.currentImage >= this.imageUrls.Count)
                    {
                        this.currentImage = 0;
                    }
                }
            }
            return ad;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            this.currentImage++;
            if (this.currentImage >= this.imageUrls.Count)
            {
                this.currentImage = 0;
            }

            // Rotate is raised after the index advances, so handlers calling GetAd get the next image.
            this.OnRotate(EventArgs.Empty);
        }

        /// <summary>
        /// Text directly after an img element sets the image URL, and text after a dest element
        /// sets the destination, with double quotes stripped. When both are non-empty the pair is
        /// stored and both reset, so either may come first within a pair.
        /// </summary>
        private void LoadXML(string url)
        {
            XmlTextReader reader = new XmlTextReader(url);
            reader.XmlResolver = null;

            String currNodeName = String.Empty;
            String imageUrl = String.Empty;
            String destinationUrl = String.Empty;

            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            currNodeName = reader.Name;
                            break;
                        case XmlNodeType.Text:
                            if (currNodeName == "img")
                            {
                                imageUrl = reader.Value.Replace("\"", "");
                            }
                            else if (currNodeName == "dest")
                            {
                                destinationUrl = reader.Value.Replace("\"", "");
                            }
                            currNodeName = String.Empty;
                            break;
                    }
                    if (!String.IsNullOrEmpty(imageUrl) && !String.IsNullOrEmpty(destinationUrl))
                    {
                        // Dictionary.Add throws ArgumentException on a repeated image URL, which
                        // aborts loading.
                        this.destinationUrls.Add(imageUrl, destinationUrl);
                        imageUrl = String.Empty;
                        destinationUrl = String.Empty;
                    }
                }
            }
            finally
            {
                reader.Close();
            }

            // The key list lets the timer and GetAd address entries by position, while
            // destinations are still looked up by key.
            this.imageUrls = new List<string>(this.destinationUrls.Keys);
        }
    }
}
