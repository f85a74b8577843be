using System;
using System.Runtime.InteropServices;

namespace GALMEZA
{
    public static class Clock
    {
        private static readonly bool isWindows = false;
        private static readonly DateTime utcStart;

        public static DateTime UtcStartTime
        {
            get
            {
                return utcStart;
            }
        }

        private static double milliseconds;

        public static double Milliseconds
        {
            get
            {
                return milliseconds;
            }
        }

        static Clock()
        {
            utcStart = DateTime.UtcNow;
            var p = Environment.OSVersion.Platform;
            // Win32S and Win32Windows are kept alongside Win32NT so every Windows platform ID
            // takes the performance-counter path.
            isWindows = p == PlatformID.Win32Windows || p == PlatformID.Win32NT || p == PlatformID.Win32S;
            // Primes the cached value so Milliseconds is not left at its default before the first
            // explicit call.
            Realtime();
        }

        /// <summary>
        /// Returns milliseconds since startup. The same value is also cached in Milliseconds,
        /// which only changes when this is called.
        /// </summary>
        public static double Realtime()
        {
            if (isWindows)
            {
                milliseconds = WindowsPerformanceCounter.GetMiliseconds();
            }
            else
            {
                //http://stackoverflow.com/questions/243351/environment-tickcount-vs-datetime-now
                //
                //Environment.TickCount can range from 0 (zero) to Int32.MaxValue (-Int32.MinValue). 
                //The count is stored as a 32-bit signed integer.
                //if application runs for more than 24 days then 
                //Environment.TickCount can wrap to negative values 

                //so it isnt quite safe to string battery events to time set by Environment.Tickcount.
                milliseconds = (DateTime.UtcNow - utcStart).TotalMilliseconds;
            }
            return milliseconds;
        }

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms644904(v=vs.85).aspx
        /// </summary>
        private static class WindowsPerformanceCounter
        {
            [DllImport("kernel32.dll")]
            static extern int QueryPerformanceFrequency(out long frequency);
            [DllImport("kernel32.dll")]
            static extern int QueryPerformanceCounter(out long counter);

            static private double scale;
            static private double offset;
            /// <summary>
            /// The counter value taken here becomes zero, so readings count from the first use of
            /// this class rather than from boot.
            /// </summary>
            static WindowsPerformanceCounter()
            {
                long frequency;
                QueryPerformanceFrequency(out frequency);
                // If the frequency is zero or the query fails, scale stays 0 and every reading
                // returns 0.
                if(frequency > 0)
                {
                    // Converts ticks to milliseconds; at a frequency of 10,000,000, scale is
                    // 0.0001 ms per tick.
                    scale = 1000.0 / frequency;
                    long counter;
                    QueryPerformanceCounter(out counter);
                    offset = scale * counter;
                }
            }

            static public double GetMiliseconds()
            {
                long counter;
                QueryPerformanceCounter(out counter);
                return scale * counter - offset;
            }
        }
    }
}
