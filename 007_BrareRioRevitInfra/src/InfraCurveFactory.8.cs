using Autodesk.Revit.DB;
using System;
using TolUtilities = BrareRio.Utils.Math;

namespace BrareRio.Revit.Infra
{
    public static partial class InfraCurveFactory
    {
    }
}
