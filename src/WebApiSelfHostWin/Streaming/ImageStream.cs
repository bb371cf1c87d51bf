/*
 * Serves the scanner's live images to an HTTP client as a multipart/x-mixed-replace stream.
 * WriteToStream polls ScannerInformation.image every 50 ms while Globals.StartStream is true. It
 * encodes each new image as JPEG and writes it as one part delimited by Boundary. Clearing
 * StartStream or a client disconnect ends the loop, and the finally closes the output.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MelteVia.NET;
using MelteVia.NET.Demo;

namespace WebApiSelfHostWin.Streaming
{
    /// <summary>The LiveTouch scanner's images as a multipart/x-mixed-replace stream of JPEG parts.</summary>
    public class ImageStream
    {
        public string Boundary { get; } = "scannerframe";

        /// <summary>
        /// Writes each new ScannerInformation.image as one part while Globals.StartStream holds, then closes
        /// the stream, which ends the response.
        /// </summary>
        public async Task WriteToStream(Stream output, HttpContent content, TransportContext context)
        {
            Image last = null;
            try
            {
                while (Globals.StartStream)
                {
                    Image image = ScannerInformation.image;
                    // Comparing references skips a frame already sent, so an image is resent only
                    // when a new object replaces it.
                    if (image != null && image != last)
                    {
                        last = image;
                        byte[] jpeg;
                        using (var bmp = image.ToBitmap())
                        using (var ms = new MemoryStream())
                        {
                            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            jpeg = ms.ToArray();
                        }
                        // Each part is --scannerframe, CRLF, the two headers and a blank line,
                        // then the JPEG bytes; for example, a 12345-byte frame gets
                        // Content-Length: 12345.
                        byte[] head = Encoding.ASCII.GetBytes("--" + Boundary + "\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                        await output.WriteAsync(head, 0, head.Length);
                        await output.WriteAsync(jpeg, 0, jpeg.Length);
                        // This CRLF ends the body so that the next boundary line starts on its own
                        // line.
                        await output.WriteAsync(new byte[] { 13, 10 }, 0, 2);
                        await output.FlushAsync();
                    }
                    // The delay runs whether or not a frame was sent, so a new image can wait up
                    // to about 50 ms, plus encoding time, before it goes out.
                    await Task.Delay(50);
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
            catch (HttpListenerException)
            {
                // The client went away.
            }
            finally
            {
                // Closing in finally ends the response on every exit path, including exceptions
                // other than the two caught.
                output.Close();
            }
        }
    }
}
