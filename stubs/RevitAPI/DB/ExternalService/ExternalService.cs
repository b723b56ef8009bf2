// Stand-in for the Revit API: an external service and the servers registered with it.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalService
    {
        private readonly Dictionary<Guid, IExternalServer> m_servers = new Dictionary<Guid, IExternalServer>();

        internal ExternalService() { }

        public void AddServer(IExternalServer server) => m_servers[server.GetServerId()] = server;

        public bool IsRegisteredServerId(Guid serverId) => m_servers.ContainsKey(serverId);

        public IExternalServer GetServer(Guid serverId) => m_servers.TryGetValue(serverId, out var server) ? server : null;
    }
}
