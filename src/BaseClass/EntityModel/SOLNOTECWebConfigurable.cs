/*
 * Holds a settable URL and a flag telling whether one is present; the flag starts true and the URL
 * starts empty.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("webConfigurable")]
    public class SOLNOTECWebConfigurable
    {
        bool hasUrlValue = true;
        string urlValue = string.Empty;

        public SOLNOTECWebConfigurable() { }

        public bool hasUrl { get => hasUrlValue; set => hasUrlValue = value; }
        public string url { get => urlValue; set => urlValue = value; }
    }
}
