namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Implemented by the SDK's caller, the control-system program that owns the devices, and handed in to the SDK.
    /// </summary>
    public interface ICPLLCOwner
    {
    }
}
