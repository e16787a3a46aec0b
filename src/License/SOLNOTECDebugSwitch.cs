using System;
using System.Reflection;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public class SOLNOTECDebugSwitch : IDisposable
    {
        public Action<bool> onChanged;
        public Action<string, Exception> onException;
        public Action<string> onConsole;

        public Func<bool> alsoOn; // Should be set before calling Start()

        private bool onState = false;
        private SOLNOTECLogger logger = new SOLNOTECLogger();
        private Assembly driverAssembly;
        private string moduleName;
        private bool traceAtStart;
        private string version = "?";
        private object syncLock = new object();
        private SOLNOTECFileFlag assemblyFlag;
        private SOLNOTECFileFlag traceFlag;
        private SOLNOTECPolling polling;
        private bool alsoOnState;
        private bool disposed = false;

        public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
        {
            driverAssembly = assembly;
            moduleName = module;
            traceAtStart = atStart;
            // The initial state is set directly, so no onChanged event is raised for it.
            isOn = atStart;

            if (isOn)
                startLogger();
        }

        public SOLNOTECLogger Logger { get { return logger; } private set { logger = value; } }
        public bool isOn { get { return onState; } private set { onState = value; } }
        public string driverVersion { get { return version; } private set { version = value; } }

        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECDebugSwitch.Dispose");

            // Set before the watchers are released so that callbacks already under way return
            // early.
            disposed = true;

            polling?.Dispose();
            assemblyFlag?.Dispose();
            traceFlag?.Dispose();

            // This is the only place the logger is stopped; turning tracing off in process leaves
            // it running.
            Logger?.Stop();
        }

        public void Start()
        {
            string name = driverAssembly.GetName().Name;

            driverVersion = SOLNOTECLicenseFiles.driverVersion(driverAssembly);            
            // An empty version is shown as "?" in the console lines.
            if (driverVersion == string.Empty)
                driverVersion = "?";

            onConsole?.Invoke("SOLNOTECDebugSwitch.Start: " + name);

            if (traceAtStart)
                CrestronConsole.PrintLine(moduleName + " v" + driverVersion + ": Trace ON");

            // Both files are watched in the same folder; either one being set turns tracing on.
            assemblyFlag = new SOLNOTECFileFlag("\\user\\", name);
            traceFlag = new SOLNOTECFileFlag("\\user\\", "tracecpllc.txt");

            foreach (SOLNOTECFileFlag flag in new[] { assemblyFlag, traceFlag })
            {
                flag.onException = flagException;
                flag.onChanged = flagChanged;
                flag.Start();
            }

            // Without a callback no polling is created, and the alsoOn state stays false.
            if (alsoOn == null)
                return;

            polling = new SOLNOTECPolling();
            polling.lowPriority = false;
            polling.onException = pollingException;
            polling.onTimedout = updateAlsoOn;
            // The first poll is not waited for: the call below checks alsoOn at once.
            polling.Start(30);

            updateAlsoOn();
        }

        private void updateAlsoOn()
        {
            if (disposed)
                return; // We don't want a timeout because polling continues after driver has been disposed

            bool value = false;
            // An exception from the callback is reported and counts as false.
            try { value = alsoOn == null ? false : alsoOn(); } catch (Exception e) { onException?.Invoke("SOLNOTECDebugSwitch.updateAlsoOn", e); }

            // process runs only when the callback's answer changes.
            if (value == alsoOnState)
                return;

            alsoOnState = value;
            process();
        }

        public void Log(string message)
        {
            Logger.Log(message);
        }

        private void process()
        {
            onConsole?.Invoke("SOLNOTECDebugSwitch.process");

            if (disposed)
                return; // We don't want to trigger an event because the switch has been disposed

            bool value;
            lock (syncLock)
            {
                // If traceAtStart is true this is always true, so tracing started by the
                // constructor can never be switched off.
                value = traceAtStart || alsoOnState || (assemblyFlag?.isSet ?? false) || (traceFlag?.isSet ?? false);
                if (value == isOn)
                    return;

                CrestronConsole.PrintLine(moduleName + " v" + driverVersion + ": Trace " + (value ? "ON" : "OFF"));

                isOn = value;
                if (value)
                    startLogger();
            }

            // Raised outside the lock so a handler can call back into this object without blocking
            // on syncLock.
            onChanged?.Invoke(value);
        }
        private void startLogger()
        {
            Logger.Start();

            // An existing display target is kept, so starting the logger again does not replace
            // it.
            if (Logger.displayMessage == null)
                Logger.displayMessage = print;
        }

        private void flagException(string source, Exception e)
        {
            onException?.Invoke(source, e);
        }

        private void flagChanged(bool value)
        {
            process();
        }

        private void pollingException(string source, Exception e)
        {
            onException?.Invoke(source, e);
        }

        private void print(string message)
        {
            CrestronConsole.PrintLine(moduleName + " v" + driverVersion + ": " + message);
        }
    }
}
