/*
 * Keeps a clock from a web time source: Sync fetches milliseconds since 1970, stores them as local
 * time and restarts a stopwatch, so Now returns that time plus elapsed time; a failed fetch
 * reschedules Sync one second later.
 */
using System;
using System.Net;

using System.Threading;

namespace VELMENEX.Net
{
    public class Time
    {
        private static System.Diagnostics.Stopwatch _Stopwatch = new System.Diagnostics.Stopwatch();

        private static Timer _Retry;
        private static DateTime _SyncTime;

        public static void Sync()
        {
            // dispose not completed retry sync job
            if (_Retry != null)
                _Retry.Dispose();

            try
            {
                WebRequest request = HttpWebRequest.Create("http://www.hko.gov.hk/cgi-bin/gts/time5a.pr");
                WebResponse response = request.GetResponse();
                long milliSec = 0;

                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                    milliSec = long.Parse(reader.ReadToEnd().Split('=')[1]);

                // The response holds milliseconds since 1970 after the first '='; if parsing fails
                // Parse throws and the catch below schedules a retry.
                lock (_Stopwatch)
                {
                    // Epoch base plus the fetched milliseconds; 86400000 gives one day past the
                    // base.
                    _SyncTime = new DateTime(1970, 1, 1).AddMilliseconds(milliSec);
                    _SyncTime = TimeZone.CurrentTimeZone.ToLocalTime(_SyncTime);

                    // Reset and start under the same lock as the time, so Now never pairs the new
                    // time with old elapsed ticks.
                    _Stopwatch.Reset();
                    _Stopwatch.Start();
                }
            }
            catch (Exception)
            {
                // Due in 1000 ms with an infinite period, so it fires once; the next Sync disposes
                // it.
                _Retry = new Timer(o => Sync(), null, 1000, Timeout.Infinite);
            }
        }

        public static bool IsSync
        {
            // Stays false until a fetch succeeds.
            get { return _SyncTime != default(DateTime); }
        }

        public static System.DateTime Now
        {
            get { lock (_Stopwatch) return _SyncTime.Add(_Stopwatch.Elapsed); }
        }
    }
}
