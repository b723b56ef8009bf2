// Stand-in for the Revit API: the ids of the built-in external services.
using System;

namespace Autodesk.Revit.DB.ExternalService
{
    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            public static ExternalServiceId RebarUpdateService { get; } = new ExternalServiceId(new Guid("5f4c7f0e-3e2a-4b55-9a8e-6f1a2d4c8b01"));
        }
    }
}
