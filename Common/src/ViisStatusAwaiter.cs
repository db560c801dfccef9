/*
 * Blocks until a service answers HTTP 200 on api/about or the time limit passes. Wait calls
 * IsAlive, runs the optional extra callback and sleeps between attempts. If no check succeeded, it
 * throws TimeoutException.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Common.Vms;

namespace Common
{
    public static class ViisStatusAwaiter
    {
        public static void Wait(Uri address, TimeSpan pollInterval, TimeSpan waitTime, Action extendedBreak = null, Action<string> logMessage = null)
        {
            var successful = false;

            var sw = new Stopwatch();
            sw.Start();

            // Elapsed time is checked only before each attempt, so the total can exceed waitTime
            // by one request and one sleep. A zero waitTime makes no attempt and throws.
            while (!successful && sw.Elapsed < waitTime)
            {
                successful = IsAlive(address, logMessage);

                if (extendedBreak != null)
                {
                    extendedBreak();
                }

                // The sleep also runs after a successful check, so Wait returns one interval after
                // success.
                Thread.Sleep((int)pollInterval.TotalMilliseconds);
            }

            if (!successful)
            {
                throw new TimeoutException("Service did not start properly in expected time");
            }
        }

        static bool IsAlive(Uri viisAddress, Action<string> logMessage = null)
        {
            try
            {
                var handler = new HttpClientHandler();
                handler.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Tls13;

                // Disposing the client also disposes the handler passed to it.
                using var httpClient = new HttpClient(handler);
                httpClient.BaseAddress = viisAddress;
                
                logMessage?.Invoke($"Request api/about for {httpClient.BaseAddress}...");

                // The relative path is combined with BaseAddress, which needs a trailing slash to
                // keep its last path segment. Any exception, including TLS or connection failures,
                // becomes false below.
                var response = httpClient.GetAsync("api/about").GetAwaiter().GetResult();
                
                logMessage?.Invoke($"Request api/about for {httpClient.BaseAddress} ends with {response.StatusCode} code");

                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception exception)
            {
                logMessage?.Invoke($"Request api/about ends with exception {exception}");
                return false;
            }
        }
    }
}
