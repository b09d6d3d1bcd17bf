/*
 * Starts a sync, waits in 100 ms steps, then prints the synced time.
 */
using System;
using System.Threading;
using VELMENEX.Net;

Time.Sync();
while (!Time.IsSync)
    Thread.Sleep(100);
Console.WriteLine(Time.Now);
