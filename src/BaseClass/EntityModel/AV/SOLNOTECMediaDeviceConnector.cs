/*
 * Describes one connector: the node and group it belongs to, its slot label, its kind and the
 * content it carries. Every string starts empty rather than null, and the kind starts as Hdmi, the
 * only value the enum has.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass.EntityModel.AV
{
    public enum SOLNOTECMediaDeviceConnectorType
    {
        Hdmi
    }

    public class SOLNOTECMediaDeviceConnector
    {
        string nameValue = string.Empty;
        public string Name { get => nameValue; set => nameValue = value; }

        string nodeValue = string.Empty;
        public string Node { get => nodeValue; set => nodeValue = value; }

        string groupValue = string.Empty;
        public string Group { get => groupValue; set => groupValue = value; }

        string slotLabelValue = string.Empty;
        public string SlotLabel { get => slotLabelValue; set => slotLabelValue = value; }

        SOLNOTECMediaDeviceConnectorType typeValue = SOLNOTECMediaDeviceConnectorType.Hdmi;
        public SOLNOTECMediaDeviceConnectorType Type { get => typeValue; set => typeValue = value; }

        /// <summary>
        /// Unlike the device's tables, this list can be replaced through the setter, so code
        /// holding the old list sees no later change.
        /// </summary>
        List<SOLNOTECMediaDeviceContentAttribute> contentAttributesValue = new List<SOLNOTECMediaDeviceContentAttribute>();
        public List<SOLNOTECMediaDeviceContentAttribute> ContentAttributes { get => contentAttributesValue; set => contentAttributesValue = value; }
    }
}
