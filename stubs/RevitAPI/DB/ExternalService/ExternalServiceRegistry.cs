// Stand-in for the Revit API: the registry of the external services: the built-in rebar update
// service, one for the session.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExternalService
{
    public static class ExternalServiceRegistry
    {
        private static readonly Dictionary<ExternalServiceId, ExternalService> s_services = new Dictionary<ExternalServiceId, ExternalService>
        {
            { ExternalServices.BuiltInExternalServices.RebarUpdateService, new ExternalService() },
        };

        /// <summary>Null for an id no service has.</summary>
        public static ExternalService GetService(ExternalServiceId serviceId) => s_services.TryGetValue(serviceId, out var service) ? service : null;
    }
}
