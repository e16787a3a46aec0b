/*
 * One point in a media device's topology, identified by Entity and Name, with the content kinds it
 * carries and an optional sub-container id. Every string and the attribute list start empty, so
 * none of them is null until a caller assigns null.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass.EntityModel.AV
{
    public class SOLNOTECMediaDeviceNode
    {
        string entityValue = string.Empty;
        public string Entity { get => entityValue; set => entityValue = value; }

        string nameValue = string.Empty;
        public string Name { get => nameValue; set => nameValue = value; }

        List<SOLNOTECMediaDeviceContentAttribute> contentAttributesValue = new List<SOLNOTECMediaDeviceContentAttribute>();
        public List<SOLNOTECMediaDeviceContentAttribute> ContentAttributes { get => contentAttributesValue; set => contentAttributesValue = value; }

        string subContainerIdValue = string.Empty;
        public string SubContainerId { get => subContainerIdValue; set => subContainerIdValue = value; }
    }
}
