namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECCommandFunction
    {
        Low,   // Button released
        High,  // Button pressed and held
        Pulse  // One-shot press
    }
}
