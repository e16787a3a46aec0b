using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls back after each interval (ms), repeating or once, until disposed. With start false
    /// the timer is created stopped.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        readonly Timer timer;

        public SOLNOTECTimer(Action callback, double interval, bool repeat, bool start)
        {
            long due = start ? (long)interval : Timeout.Infinite;
            timer = new Timer(state => callback(), null, due, repeat ? (long)interval : Timeout.Infinite);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
