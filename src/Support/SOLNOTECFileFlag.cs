using System;
using Crestron.SimplSharp.CrestronIO;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// A flag that is set while a file exists on the control system. The file is checked at Start
    /// and then every second; onChanged is called on each change.
    /// </summary>
    public class SOLNOTECFileFlag : IDisposable
    {
        public Action<bool> onChanged;
        public Action<string, Exception> onException;

        readonly string path;
        bool isSetValue;
        SOLNOTECPolling polling;

        public SOLNOTECFileFlag(string folder, string fileName)
        {
            path = folder + fileName;
        }

        public bool isSet { get => isSetValue; private set => isSetValue = value; }

        public void Start()
        {
            check();

            polling = new SOLNOTECPolling();
            polling.lowPriority = true;
            polling.onTimedout = check;
            polling.Start(1);
        }

        void check()
        {
            try
            {
                bool value = File.Exists(path);
                if (value == isSet)
                    return;

                isSet = value;
                onChanged?.Invoke(value);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECFileFlag.check " + path, e);
            }
        }

        public void Dispose()
        {
            polling?.Dispose();
        }
    }
}
