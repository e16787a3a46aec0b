/*
 * Groups the optional feature objects a device may have: power, media topology, transport and menu
 * keys. A null property means the device lacks that feature, so code that reaches for a capability
 * has to check for null first. SOLNOTECVideoServerDevice fills all four.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel.AV;

namespace SOLNOTEC.BaseClass.EntityModel
{
    /// <summary>
    /// All capabilities start null; a device type fills the ones it has.
    /// </summary>
    public class SOLNOTECDeviceCapabilities
    {
        SOLNOTECDevicePower devicePowerValue = null;
        public SOLNOTECDevicePower devicePower { get => devicePowerValue; set => devicePowerValue = value; }

        SOLNOTECMediaDevice mediaDeviceValue = null;
        public SOLNOTECMediaDevice mediaDevice { get => mediaDeviceValue; set => mediaDeviceValue = value; }

        SOLNOTECMediaPlayback mediaPlaybackValue = null;
        public SOLNOTECMediaPlayback mediaPlayback { get => mediaPlaybackValue; set => mediaPlaybackValue = value; }

        SOLNOTECMenuButton menuButtonValue = null;
        public SOLNOTECMenuButton menuButton { get => menuButtonValue; set => menuButtonValue = value; }
    }
}
