/*
 * Power control: three parameterless handlers that a device assigns, and a state that starts Off
 * and changes only when something sets it.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECDevicePowerState
    {
        Off,
        On
    }

    public class SOLNOTECDevicePower
    {
        public Action onOn;
        public Action onOff;
        public Action onToggle;

        SOLNOTECDevicePowerState stateValue = SOLNOTECDevicePowerState.Off;
        public SOLNOTECDevicePowerState state { get => stateValue; set => stateValue = value; }
    }
}
