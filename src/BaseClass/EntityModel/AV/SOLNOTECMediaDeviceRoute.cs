/*
 * Two route records. An available route lists the video and audio sources that may feed a
 * destination and whether it is always on. An active route names the video and audio source in use
 * now. Every member starts empty or false.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass.EntityModel.AV
{
    public class SOLNOTECMediaDeviceAvailableRoute
    {
        List<string> videoSourcesValue = new List<string>();
        public List<string> VideoSources { get => videoSourcesValue; set => videoSourcesValue = value; }

        List<string> audioSourcesValue = new List<string>();
        public List<string> AudioSources { get => audioSourcesValue; set => audioSourcesValue = value; }

        bool permanentlyActiveValue = false;
        public bool PermanentlyActive { get => permanentlyActiveValue; set => permanentlyActiveValue = value; }
    }

    public class SOLNOTECMediaDeviceActiveRoute
    {
        string videoValue = string.Empty;
        public string Video { get => videoValue; set => videoValue = value; }

        string audioValue = string.Empty;
        public string Audio { get => audioValue; set => audioValue = value; }
    }
}
