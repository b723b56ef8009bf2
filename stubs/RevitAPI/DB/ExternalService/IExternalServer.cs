// Stand-in for the Revit API: a server of an external service.
using System;

namespace Autodesk.Revit.DB.ExternalService
{
    public interface IExternalServer
    {
        Guid GetServerId();

        ExternalServiceId GetServiceId();

        string GetName();

        string GetVendorId();

        string GetDescription();
    }
}
