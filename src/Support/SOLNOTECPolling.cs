using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls onTimedout every given number of seconds on a thread of its own until disposed.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        public Action onTimedout;
        public Action<string, Exception> onException;

        bool lowPriorityValue;
        readonly ManualResetEvent stopped = new ManualResetEvent(false);

        /// <summary>
        /// Chooses the polling thread's priority: below normal when true. Set before Start.
        /// </summary>
        public bool lowPriority { get => lowPriorityValue; set => lowPriorityValue = value; }

        public void Start(int seconds)
        {
            var thread = new Thread(() => run(seconds))
            {
                Name = "SOLNOTECPolling",
                IsBackground = true,
                Priority = lowPriority ? ThreadPriority.BelowNormal : ThreadPriority.Normal
            };
            thread.Start();
        }

        void run(int seconds)
        {
            while (!stopped.WaitOne(seconds * 1000))
            {
                try
                {
                    onTimedout?.Invoke();
                }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECPolling.onTimedout", e);
                }
            }
        }

        public void Dispose()
        {
            stopped.Set();
        }
    }
}
