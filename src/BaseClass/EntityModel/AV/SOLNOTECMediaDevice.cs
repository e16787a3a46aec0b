/*
 * Holds a device's media topology in four string-keyed tables: nodes, connectors, available routes
 * and active routes. Two flags sit beside the tables and start false. The tables are created once
 * and cannot be replaced, so a device fills them in place and readers always see the same
 * dictionary objects.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass.EntityModel.AV
{
    public class SOLNOTECMediaDevice
    {
        bool hasNodeSubContainersValue = false;
        public bool hasNodeSubContainers { get => hasNodeSubContainersValue; set => hasNodeSubContainersValue = value; }

        bool hasRouteValue = false;
        public bool hasRoute { get => hasRouteValue; set => hasRouteValue = value; }

        /// <summary>
        /// Whoever fills this table chooses the keys. Calling Add twice with the same key throws,
        /// while the indexer overwrites the earlier entry.
        /// </summary>
        readonly Dictionary<string, SOLNOTECMediaDeviceNode> nodesValue = new Dictionary<string, SOLNOTECMediaDeviceNode>();
        public Dictionary<string, SOLNOTECMediaDeviceNode> nodes { get => nodesValue; }

        readonly Dictionary<string, SOLNOTECMediaDeviceConnector> connectorsValue = new Dictionary<string, SOLNOTECMediaDeviceConnector>();
        public Dictionary<string, SOLNOTECMediaDeviceConnector> connectors { get => connectorsValue; }

        readonly Dictionary<string, SOLNOTECMediaDeviceAvailableRoute> availableRoutesValue = new Dictionary<string, SOLNOTECMediaDeviceAvailableRoute>();
        public Dictionary<string, SOLNOTECMediaDeviceAvailableRoute> availableRoutes { get => availableRoutesValue; }

        readonly Dictionary<string, SOLNOTECMediaDeviceActiveRoute> activeRoutesValue = new Dictionary<string, SOLNOTECMediaDeviceActiveRoute>();
        public Dictionary<string, SOLNOTECMediaDeviceActiveRoute> activeRoutes { get => activeRoutesValue; }
    }
}
