using System;
using System.IO;
using MelteVia.NET;
using MelteVia.NET.Demo;

namespace WebApiSelfHostWin
{
    /// <summary>A capture as the page gets it: the image file, the ISO template and the WSQ file, each in base64.</summary>
    public class Fingerprints
    {
        public string FPImgString { get; set; }
        public string IsoTemplate { get; set; }
        public string WSQImage { get; set; }
        public string DeviceName { get; set; }
        public string ErrMsg { get; set; }

        /// <summary>Fills the image (PNG), template and WSQ from a GRAY8 capture.</summary>
        internal void SetImage(byte[] gray, int width, int height)
        {
            using (var bmp = new Image(width, height, gray, ImageFormat.GRAY8).ToBitmap())
            using (var png = new MemoryStream())
            {
                bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                FPImgString = Convert.ToBase64String(png.ToArray());
                IsoTemplate = Globals.BmpToISO(bmp);
                WSQImage = Globals.CompressToWSQ(bmp, 75, 500);
            }
        }
    }
}
