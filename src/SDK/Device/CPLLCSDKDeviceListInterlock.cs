/*
 * Wraps a list-button device so that its UI list is an interlock list, and passes that list's
 * current value and mode setting through to the device.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
{
       #region Constructors
       public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number) { }

       #endregion

       #region Overridden methods

       /// <summary>
       /// Builds an interlock list using the device's cover type, so the casts in Current and
       /// setMode can succeed on it.
       /// </summary>
       protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
       {
              onConsole?.Invoke(string.Format("CPLLCSDKDeviceListInterlock:{0} newList {1} {2}", this.device.Name, item, number));
              return new CPLLCSDKExtensionUIListInterlock(this.owner, this.devDeviceType().coverType, 100, item, number);
       }

       #endregion

       #region IDeviceListInterlock
       /// <summary>
       /// Returns an empty string, never null, when _list is missing, is not an interlock list, or
       /// has a null Current.
       /// </summary>
       public string Current { get { return (this._list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty; } }

       public void setMode(string mode)
       {
              // The mode is logged even when the call below does nothing because _list is not an
              // interlock list.
              onConsole?.Invoke("CPLLCSDKDeviceListInterlock:" + this.device.Name + " setMode " + mode);
              (this._list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
       }

       #endregion
}
}
