/*
 * Hosts the Web API at the BaseAddress app setting, or at a default local address when unset,
 * until Enter is pressed. Disposing the host stops it.
 */
using System;
using System.Configuration;
using Microsoft.Owin.Hosting;

namespace WebApiSelfHostWin
{
    public class Program
    {
        public static void Main()
        {
            string baseAddress = ConfigurationManager.AppSettings["BaseAddress"] ?? "http://localhost:9000/";
            using (WebApp.Start<Startup>(baseAddress))
            {
                Console.WriteLine("Scanner service on " + baseAddress + " - press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
