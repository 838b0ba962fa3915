/*
 * Self-hosts the Nancy modules on localhost port 12345 and lets Nancy create URL reservations
 * itself. It serves until a console line is read, and then the using block disposes the host.
 */
using Nancy.Hosting.Self;
using System;

namespace MailJet
{
    class Program
    {
        static void Main(string[] args)
        {
            HostConfiguration hostConfigs = new HostConfiguration()
            {
                UrlReservations = new UrlReservations() { CreateAutomatically = true }
            };

            using (var host = new NancyHost(hostConfigs, new Uri("http://localhost:12345/")))
            {
                host.Start();
                Console.WriteLine("Running on http://localhost:12345");
                Console.ReadLine();
            }
        }
    }
}
