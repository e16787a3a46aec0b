/*
 * A button list that also remembers one current mode string. setMode stores any string without
 * checking it against the list, and turns null into empty so Current is never null.
 */
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int size, string item, int number) : base(owner, coverType, size, item, number)
        {
        }

        string currentValue = string.Empty;
        public string Current { get => currentValue; private set => currentValue = value; }

        public void setMode(string mode)
        {
            Current = mode ?? string.Empty;
        }
    }
}
