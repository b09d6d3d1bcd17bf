using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VELMENEX.Net;
using Xunit;

public class TimeTests
{
    [Fact]
    public void SyncRetriesUntilServerAnswersThenNowRuns()
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);

        Time.Sync();
        Assert.False(Time.IsSync);

        Process server = Process.Start("python3", $"\"{Path.Combine(AppContext.BaseDirectory, "hko_time.py")}\" {port}");
        try
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!Time.IsSync && DateTime.Now < deadline)
                Thread.Sleep(50);
            Assert.True(Time.IsSync);
            Assert.InRange((Time.Now - DateTime.Now).TotalSeconds, -2, 2);

            DateTime before = Time.Now;
            Thread.Sleep(200);
            Assert.InRange((Time.Now - before).TotalMilliseconds, 200, 1000);
        }
        finally
        {
            server.Kill();
        }
    }
}
