/*
 * Hosts the service's OWIN Startup in this process and drives its HTTP API through HttpClient.
 * Service is an xUnit class fixture, so one host and client serve every ServiceTests test and are
 * disposed after them. The helpers wrap api/Main: GET lists devices, PUT with DevName selects one
 * and returns what it can scan, and GET with DevName and objToScan captures and returns a base64
 * image, ISO template and WSQ image. The last test runs the multipart stream endpoint alongside a
 * capture.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebApiSelfHostWin.Tests
{
    /// <summary>The service's own Startup, hosted in this process on a free loopback port.</summary>
    public sealed class Service : IDisposable
    {
        private readonly IDisposable host;
        public readonly HttpClient Client;

        public Service()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped so that WebApp can bind
            // to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            host = WebApp.Start<Startup>(url);
            Client = new HttpClient { BaseAddress = new Uri(url), Timeout = TimeSpan.FromSeconds(30) };
        }

        public void Dispose()
        {
            // The client is disposed before the host it talks to.
            Client.Dispose();
            host.Dispose();
        }
    }

    public class ServiceTests : IClassFixture<Service>
    {
        private readonly HttpClient client;

        public ServiceTests(Service service)
        {
            client = service.Client;
        }

        private async Task<JObject> Send(HttpMethod method, string path)
        {
            var response = await client.SendAsync(new HttpRequestMessage(method, path));
            // Any non-2xx status throws here, so every helper also asserts success.
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        private async Task<string[]> List()
        {
            return Strings((await Send(HttpMethod.Get, "api/Main"))["DevicesList"]);
        }

        private Task<JObject> Select(string name)
        {
            // Escaped because device names contain spaces and punctuation.
            return Send(HttpMethod.Put, "api/Main?DevName=" + Uri.EscapeDataString(name));
        }

        private Task<JObject> Capture(string name, string objToScan)
        {
            return Send(HttpMethod.Get, "api/Main?DevName=" + Uri.EscapeDataString(name) + "&objToScan=" + Uri.EscapeDataString(objToScan));
        }

        private static string[] Strings(JToken list)
        {
            return list.Select(x => (string)x).ToArray();
        }

        private static async Task<int> Read(Stream stream, byte[] buffer)
        {
            var read = stream.ReadAsync(buffer, 0, buffer.Length);
            // WhenAny returns whichever task finishes first. If the 20 s delay wins, the read is
            // stuck and the test fails; otherwise Result is already complete, and 0 means end of
            // stream.
            Assert.Same(read, await Task.WhenAny(read, Task.Delay(20000)));
            return read.Result;
        }

        [Fact]
        public async Task ListHoldsPlaceholderThenGreenBitSecuGenLiveTouch_WithCors()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Main");
            request.Headers.Add("Origin", "http://webapi.scanportal.example");
            var response = await client.SendAsync(request);
            // CORS: the request's Origin is echoed back.
            Assert.Equal("http://webapi.scanportal.example", response.Headers.GetValues("Access-Control-Allow-Origin").Single());

            var names = Strings(JObject.Parse(await response.Content.ReadAsStringAsync())["DevicesList"]);
            Assert.Equal("---Select Scanner---", names[0]);
            // Each name maps to its kind, 1 to 3, or to 0 when it holds none of the markers.
            var kinds = names.Skip(1).Select(n => n.Contains("GreenBit") ? 1 : n.Contains("SecuGen") ? 2 : n.Contains("LiveTouch") ? 3 : 0).ToArray();
            Assert.Equal(kinds.OrderBy(k => k), kinds);
            // Sorted kinds whose distinct values are exactly 1,2,3 mean every kind is present, no
            // unknown name is listed, and the list is grouped by kind. For example, 1,1,2,3
            // passes, but 2,1,3 fails the order check.
            Assert.Equal(new[] { 1, 2, 3 }, kinds.Distinct());
            // Only one device of kind 3 exists, so names.Last() stands for it in the other tests.
            Assert.Equal(1, kinds.Count(k => k == 3));
        }

        [Fact]
        public async Task SelectListsWhatEachKindScans_ErrMsgForNoDevice()
        {
            var names = await List();
            var placeholder = await Select(names[0]);
            // The placeholder selects nothing but is not an error.
            Assert.Empty(placeholder["ObjectsToScanList"]);
            Assert.Null((string)placeholder["ErrMsg"]);
            Assert.Equal(new[] { "Put any plan finger" }, Strings((await Select(names.First(n => n.Contains("SecuGen"))))["ObjectsToScanList"]));
            Assert.NotEmpty((await Select(names.Last()))["ObjectsToScanList"]);
            var greenBit = await Select(names.First(n => n.Contains("GreenBit")));
            Assert.Null((string)greenBit["ErrMsg"]);
            Assert.NotEmpty(greenBit["ObjectsToScanList"]);
            // An unknown name still answers 2xx and reports the problem in ErrMsg.
            Assert.False(string.IsNullOrEmpty((string)(await Select("No Such Scanner"))["ErrMsg"])); 
        }

        [Fact]
        public async Task CaptureGivesImageTemplateAndWsqForEachKind()
        {
            var names = await List();
            string greenBit = names.First(n => n.Contains("GreenBit")), liveTouch = names.Last();
            string greenBitObject = (string)(await Select(greenBit))["ObjectsToScanList"][0];
            string scanMode = (string)(await Select(liveTouch))["ObjectsToScanList"][0];
            // The second kind is captured with an empty object to scan, which the first kind
            // rejects below.
            var captures = new[]
            {
                Tuple.Create(greenBit, greenBitObject, "greenbit"),
                Tuple.Create(names.First(n => n.Contains("SecuGen")), "", "secugen"),
                Tuple.Create(liveTouch, scanMode, "livetouch"),
            };
            foreach (var c in captures)
            {
                var fp = await Capture(c.Item1, c.Item2);
                Assert.Null((string)fp["ErrMsg"]);
                // DeviceName is the lowercase kind, not the listed name.
                Assert.Equal(c.Item3, (string)fp["DeviceName"]);
                using (var image = new Bitmap(new MemoryStream(Convert.FromBase64String((string)fp["FPImgString"]))))
                {
                    Assert.True(image.Width > 0 && image.Height > 0);
                }
                // The ISO finger minutiae record's format identifier and version.
                Assert.StartsWith("FMR\0 20\0", Encoding.ASCII.GetString(Convert.FromBase64String((string)fp["IsoTemplate"])));
                var wsq = Convert.FromBase64String((string)fp["WSQImage"]);
                // WSQ start-of-image and end-of-image markers.
                Assert.Equal(new byte[] { 0xFF, 0xA0 }, wsq.Take(2));
                Assert.Equal(new byte[] { 0xFF, 0xA1 }, wsq.Skip(wsq.Length - 2));
            }
            Assert.Equal("Object to scan not set", (string)(await Capture(greenBit, ""))["ErrMsg"]);
        }

        [Fact]
        public async Task StreamSendsJpegDuringLiveTouchCapture_EndsOnStop_OtherNames202()
        {
            // This name gets 202 Accepted rather than a stream.
            Assert.Equal(HttpStatusCode.Accepted, (await client.GetAsync("api/StreamDevice/StartStream?device=GreenBit")).StatusCode);
            var names = await List();
            string liveTouch = names.Last(), scanMode = (string)(await Select(liveTouch))["ObjectsToScanList"][0];

            // The headers come with the first part, so the capture starts before the answer is awaited.
            var answer = client.GetAsync("api/StreamDevice/StartStream?device=" + Uri.EscapeDataString(liveTouch), HttpCompletionOption.ResponseHeadersRead);
            var capture = Capture(liveTouch, scanMode);
            // ResponseHeadersRead let answer complete on the headers alone, leaving the body to be
            // read as a stream while the capture runs.
            var response = await answer;
            Assert.StartsWith("multipart/x-mixed-replace", response.Content.Headers.GetValues("Content-Type").Single());
            var stream = await response.Content.ReadAsStreamAsync();
            var buffer = new byte[1 << 16];
            var received = new StringBuilder();
            // Reads until a part's headers, and a blank line followed by FF D8 (the JPEG start
            // marker), have arrived.
            while (!received.ToString().Contains("Content-Type: image/jpeg\r\nContent-Length: ") || !received.ToString().Contains("\r\n\r\n\u00FF\u00D8"))
            {
                int n = await Read(stream, buffer);
                Assert.True(n > 0);
                received.Append(Encoding.GetEncoding(28591).GetString(buffer, 0, n));
            }
            // The capture must also succeed, since Send throws on an error status.
            await capture;

            Assert.Equal(HttpStatusCode.Accepted, (await client.GetAsync("api/StreamDevice/StopStream")).StatusCode);
            // After StopStream the body must end: each read is still bounded by 20 s and must
            // eventually return 0.
            while (await Read(stream, buffer) > 0)
            {
            }
        }
    }
}
