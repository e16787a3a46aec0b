namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A device shown on the panel as a list of buttons.
    /// </summary>
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
    }
}
