/*
 * Common state for every device: identity strings that start empty, a number, an availability flag
 * that starts false, two diagnostic callbacks and the capabilities object.
 */
using System;
using SOLNOTEC.BaseClass.EntityModel;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECBaseDevice
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        int numberValue = 0;
        public int Number { get => numberValue; set => numberValue = value; }

        string nameValue = string.Empty;
        public string Name { get => nameValue; set => nameValue = value; }

        string manufacturerValue = string.Empty;
        public string Manufacturer { get => manufacturerValue; set => manufacturerValue = value; }

        string modelValue = string.Empty;
        public string Model { get => modelValue; set => modelValue = value; }

        string firmwareVersionValue = string.Empty;
        public string FirmwareVersion { get => firmwareVersionValue; set => firmwareVersionValue = value; }

        bool isAvailableValue = false;
        public bool isAvailable { get => isAvailableValue; set => isAvailableValue = value; }

        SOLNOTECDeviceCapabilities capabilitiesValue = new SOLNOTECDeviceCapabilities();
        /// <summary>
        /// Only subclasses can replace the capabilities object itself. Any caller can still set the
        /// capability properties inside it, because those setters are public.
        /// </summary>
        public SOLNOTECDeviceCapabilities Capabilities { get => capabilitiesValue; protected set => capabilitiesValue = value; }
    }
}
