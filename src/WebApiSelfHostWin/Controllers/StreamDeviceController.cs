/*
 * Starts and stops a live image stream for a device, sharing the on/off state through
 * Globals.StartStream. A device name containing "live" gets a streaming response fed by
 * ImageStream. Any other name, and StopStream, clear the flag and reply 202 Accepted.
 */
using Microsoft.Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Dynamic;
using System.Xml.Linq;
using System.Net.Http.Headers;
using WebApiSelfHostWin.Streaming;

namespace WebApiSelfHostWin.Controllers
{
    [System.Web.Http.Cors.EnableCors(origins: "http://webapi.scanportal.example , https://webapi.scanportal.example , https://172.16.0.21 , http://172.16.0.21, https://api.scanportal.example ", headers: "*", methods: "*")]
    public class StreamDeviceController : ApiController
    {
        [HttpGet]
        public HttpResponseMessage StartStream(string device)
        {
            if (device.ToLower().Contains("live"))
            {
                Globals.StartStream = true;
                //instantiate your ImageStream helper class
                var imageStream = new ImageStream();

                //Create a HttpResponseMessage and set its content 
                HttpResponseMessage result = Request.CreateResponse();
                // PushStreamContent keeps the response open and lets WriteToStream write into it
                // after the action returns.
                result.Content = new PushStreamContent(imageStream.WriteToStream);
                // The default header is removed first so only the multipart type, whose boundary
                // matches ImageStream's, is sent; with x-mixed-replace each part replaces the
                // previous one in the client.
                result.Content.Headers.Remove("Content-Type");
                result.Content.Headers.TryAddWithoutValidation("Content-Type", "multipart/x-mixed-replace;boundary=" + imageStream.Boundary);
                return result;
            }
            else
            {
                Globals.StartStream = false;
                HttpResponseMessage r = Request.CreateResponse();
                r.StatusCode = HttpStatusCode.Accepted;
                return r;
            }
        }

        [HttpGet]
        public HttpResponseMessage StopStream()
        {
            Globals.StartStream = false;
            HttpResponseMessage Result = Request.CreateResponse();
            Result.StatusCode = HttpStatusCode.Accepted;
            return Result;
        }
    }




}
