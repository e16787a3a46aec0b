using System;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Hands each message logged while it is started to displayMessage.
    /// </summary>
    public class SOLNOTECLogger
    {
        public Action<string> displayMessage;

        volatile bool started;

        public void Start()
        {
            started = true;
        }

        public void Stop()
        {
            started = false;
        }

        public void Log(string message)
        {
            if (started)
                displayMessage?.Invoke(message);
        }
    }
}
