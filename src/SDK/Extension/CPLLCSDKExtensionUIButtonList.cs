namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The UI list of number buttons for item on the owner's panel.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int size, string item, int number)
        {
        }
    }
}
