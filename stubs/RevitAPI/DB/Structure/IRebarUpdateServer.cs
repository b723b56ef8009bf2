// Stand-in for the Revit API: a server of the rebar update service, which generates the curves of
// the free-form bars made for it.
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB.Structure
{
    public interface IRebarUpdateServer : IExternalServer
    {
        bool GenerateCurves(RebarCurvesData data);

        bool GetCustomHandleName(RebarHandleNameData handleNameData);

        bool GetCustomHandles(RebarHandlesData handlesData);

        bool GetHandlesPosition(RebarHandlePositionData handlePositionData);

        bool TrimExtendCurves(RebarTrimExtendData trimExtendData);
    }
}
