/*
 * Checks that time sync fails while the proxy port gives a malformed reply or refuses connections,
 * then succeeds once a local script serves that port, with Now near the local clock and advancing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VELMENEX.Net;
using Xunit;

public class TimeTests
{
    [Fact]
    public void SyncRetriesUntilServerAnswersThenNowRuns()
    {
        TcpListener bad = new TcpListener(IPAddress.Loopback, 0);
        bad.Start();
        int port = ((IPEndPoint)bad.LocalEndpoint).Port;
        // Default-proxied web requests go to this port, so one port serves every phase.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        bad.AcceptSocketAsync().ContinueWith(t => { t.Result.Receive(new byte[4096]); t.Result.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n0=x")); t.Result.Close(); });

        Time.Sync();
        Assert.False(Time.IsSync);
        bad.Stop();
        Time.Sync();
        // No Sync call follows, so the wait below relies on retries already underway.
        Assert.False(Time.IsSync);

        Process server = Process.Start("python3", $"\"{Path.Combine(AppContext.BaseDirectory, "hko_time.py")}\" {port}");
        try
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!Time.IsSync && DateTime.Now < deadline)
                Thread.Sleep(50);
            Assert.True(Time.IsSync);
            // Allows two seconds either way from the local clock.
            Assert.InRange((Time.Now - DateTime.Now).TotalSeconds, -2, 2);

            DateTime before = Time.Now;
            Thread.Sleep(200);
            // Sleeping 200 ms should advance Now by 200 to 1000 ms.
            Assert.InRange((Time.Now - before).TotalMilliseconds, 200, 1000);
        }
        finally
        {
            server.Kill();
        }
    }
}
