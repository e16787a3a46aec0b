/*
 * Builds a device type for a button list, using the runtime class name of the list's device as the
 * cover type.
 */
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKDeviceType
    {
        public CPLLCSDKDeviceType(string coverType)
        {
            coverTypeValue = coverType;
        }

        readonly string coverTypeValue;
        public string coverType { get => coverTypeValue; }
    }

    public static class CPLLCSDKExtension
    {
        /// <summary>
        /// The cover is chosen by the device's class.
        /// </summary>
        public static CPLLCSDKDeviceType devDeviceType(this CPLLCSDKDeviceButtonList list)
        {
            // GetType returns the actual class, so a subclass of SOLNOTECListButtonsDevice yields
            // its own name. A null device throws here.
            return new CPLLCSDKDeviceType(list.device.GetType().Name);
        }
    }
}
