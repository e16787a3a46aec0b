/*
 * A device type whose constructor fills all four capabilities, so none of them is null on this
 * type or its subclasses once construction ends.
 */
using SOLNOTEC.BaseClass.EntityModel.AV;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECVideoServerDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECVideoServerDevice()
        {
            Capabilities.devicePower = new SOLNOTECDevicePower();
            Capabilities.mediaDevice = new SOLNOTECMediaDevice();
            Capabilities.mediaPlayback = new SOLNOTECMediaPlayback();
            Capabilities.menuButton = new SOLNOTECMenuButton();
        }
    }
}
