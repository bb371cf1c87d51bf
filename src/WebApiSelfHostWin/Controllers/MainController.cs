/*
 * Web API endpoints that list attached GreenBit, SecuGen and LiveTouch fingerprint scanners,
 * return the scan objects a chosen device supports, and capture a print. Each action picks a
 * scanner family by a case-insensitive substring of the device name, so the names that Get()
 * returns drive the other two actions. LiveTouch calls go through the MainViewModel taken from
 * ScannerInformation and wait on its shared Finished flag for a capture.
 */
using Microsoft.Owin;
using NewScanner.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Dynamic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GBMSAPI_NET;
using SourceAFIS;
using WebApiSelfHostWin.Streaming;
using MelteVia.NET;
using WebApiSelfHostWin.Classes;
using MelteVia.NET.Demo;
using SourceAFIS.API;

namespace WebApiSelfHostWin.Controllers
{
    /// <summary>
    /// Allows cross-origin requests from the listed origins with any header and method.
    /// </summary>
    [System.Web.Http.Cors.EnableCors(origins: "http://webapi.scanportal.example , https://webapi.scanportal.example , https://172.16.0.21 , http://172.16.0.21, https://api.scanportal.example ", headers: "*", methods: "*")]
    public class MainController : ApiController
    {
        public Classes.Devices Get()
        {
            Classes.Devices d = new Classes.Devices();
            // The placeholder always comes first, and PUT matches it by "select scanner".
            d.DevicesList.Add("---Select Scanner---");
            // Cleared so the LiveTouch name is added below only when GetScanner finds a scanner
            // during this call.
            ScannerInformation.ScannerName = "";
            GreenBit G = new GreenBit();
            DeviceInfo greenBitDevices = G.GetDevices();
            // GreenBit devices are added only when their query reports no error message.
            if (string.IsNullOrEmpty(greenBitDevices.ErrMsg))
            {
                foreach(string dev in greenBitDevices.DevicesList)
                {
                    d.DevicesList.Add(dev);
                }
            }
            var Secug = new SecugenLibrary();
            var SecDevices = Secug.Load();
            foreach(string Dev in SecDevices)
            {
                d.DevicesList.Add(Dev);
            }
            viewModel.GetScanner();
            if (!string.IsNullOrEmpty(ScannerInformation.ScannerName))
            {
                d.DevicesList.Add(ScannerInformation.ScannerName);
            }
            return d;
        }

        // GET: api/Main/5
        public async Task<Fingerprints> Get(string DevName, string objToScan)
        {
            // Order matters: a name containing both "secugen" and "livetouch" goes to SecuGen, and
            // a name matching neither falls through to GreenBit.
            if (DevName.ToLower().Contains("secugen"))
            {
                var Secug = new SecugenLibrary();
                var fp = Secug.Get(DevName);
                fp.DeviceName = "secugen";
                return fp;
            }

            else if (DevName.ToLower().Contains("livetouch"))
            {
                viewModel.m_Scanner.ScanMode = ScannerInformation.GetScanMode(objToScan);
                viewModel.m_Scanner.ExecuteAutoScanCommand();
                // Runs wait() on a pool thread so the request awaits until
                // ScannerInformation.Finished is true.
                await Task.Run(() => wait());
                Fingerprints fp = new Fingerprints();
                System.Drawing.Bitmap bmp = ScannerInformation.image.ToBitmap();
                System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();
                // ImageConverter encodes the bitmap into image bytes, which are then sent
                // Base64-encoded.
                byte[] d = (byte[])converter.ConvertTo(bmp, typeof(byte[]));
                fp.FPImgString = Convert.ToBase64String(d);
                fp.IsoTemplate = Globals.BmpToISO(bmp);
                fp.WSQImage = Globals.CompressToWSQ(bmp, 75, 500);
                // Disposed only after the ISO template and WSQ image have been made from it.
                bmp.Dispose();
                fp.DeviceName = "livetouch";
                return fp;
            }
            Fingerprints f = new Fingerprints();
            f.DeviceName = "greenbit";
            // Without a scan object the device is not touched and the error goes back in ErrMsg.
            if (!string.IsNullOrEmpty(objToScan))
            {
                GreenBit gb = new GreenBit();
                f = gb.Capture(objToScan);
            }
            else
                f.ErrMsg = "Object to scan not set";
            return f;
        }

        private int wait()
        {
            // Polls the flag in a tight loop with no timeout, so the call returns only once
            // Finished is set.
            while (ScannerInformation.Finished == false)
            {
            }
            return 1;
        }

        // PUT: api/Main/5
        public DeviceInfo PUT(string DevName)
        {
            DeviceInfo dif = new DeviceInfo();
            if (DevName.ToLower().Contains("select scanner"))
            {
                return dif;
            }
            else if (DevName.ToLower().Contains("secugen"))
            {
                dif.ObjectsToScanList.Add("Put any plan finger");
                return dif;
            }
            else if (DevName.ToLower().Contains("livetouch"))
            {
                if(viewModel.m_Scanner != null)
                {
                    viewModel.OpenScanner();
                }
                
                var Options = viewModel.GetScannerOptions();
                try
                {
                    // ToArray forces the lazy mode query; if it throws, for example when no
                    // scanner view model exists, the catch leaves the list empty.
                    dif.ObjectsToScanList.AddRange(Options.Select(x => x.ToString()).ToArray());
                }
                catch { }

                return dif;
            }
            GreenBit g = new GreenBit();
            // GreenBit devices are selected by their position in MainClass.DevicesList.
            dif = g.SelectDevice(GetIndex(DevName));
            return dif;
        }

        private int GetIndex(string name)
        {
            return MainClass.DevicesList.IndexOf(name);
        }
        private MainViewModel viewModel = ScannerInformation.GetScanner();
    }




}
