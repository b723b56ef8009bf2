/*
 * Internal reference extraction flags; AnyGeometry combines Instance, DuplicatedCurves and
 * DirectShape, giving 32 | 2 | 256 = 290.
 */
using System;

namespace BrareRio.Revit.Infra
{
    [Flags]
    internal enum ReferenceExtractionMode : int
    {
        Undefined = 0,
        FamilyGeometry = 1,
        Symbol = 16,
        Instance = 32,
        TransformedSymbol = 64,
        DuplicatedCurves = 2,
        DirectShape = 256,
        ModelCurves = 512,
        CurveByPoints = 1024,
        AnyGeometry = Instance | DuplicatedCurves | DirectShape
    }
}
