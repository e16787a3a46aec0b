/*
 * Ties an owner and a list-buttons device to a UI button list, built once in the constructor with
 * size 100 and a cover type taken from the device's class name.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceButtonList
    {
        public Action<string> onConsole;

        protected CPLLCSDKExtensionUIButtonList _list;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            // Owner and device are stored before newList runs because the default newList reads
            // both. An override runs before a subclass's own constructor body, so it cannot rely
            // on fields that body sets.
            ownerValue = owner;
            deviceValue = device;
            _list = newList(item, number);
        }

        readonly ICPLLCOwner ownerValue;
        public ICPLLCOwner owner { get => ownerValue; }

        readonly SOLNOTECListButtonsDevice deviceValue;
        public SOLNOTECListButtonsDevice device { get => deviceValue; }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(this.owner, this.devDeviceType().coverType, 100, item, number);
        }
    }
}
