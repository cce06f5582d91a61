/*
 * Downloads an ad image over HTTP when an Ad is constructed and pairs it with the URL the ad links
 * to. Both fields are set once and never change. Any download or decoding failure propagates out
 * of the constructor, so no Ad exists without an image.
 */
using System.Net;
using System.Drawing;
using System.IO;
using System;

namespace CrossTalkEVP
{
    public class Ad
    {
        public readonly Image Image;
        public readonly string DestinationUrl;

        public Ad(string imageUrl, string destinationUrl)
        {
            try
            {
                this.Image = DownloadImage(imageUrl);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            this.DestinationUrl = destinationUrl;
        }

        private static Image DownloadImage(string url)
        {
            Image img = null;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.AllowWriteStreamBuffering = true;
                req.Timeout = 20000; // Allows for 20 seconds to download the image

                // GetResponse blocks the calling thread until the server answers or the 20-second
                // timeout elapses.
                WebResponse response = req.GetResponse();
                try
                {
                    Stream stream = response.GetResponseStream();

                    img = Image.FromStream(stream);
                }
                finally
                {
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return img;
        }
    }
}
