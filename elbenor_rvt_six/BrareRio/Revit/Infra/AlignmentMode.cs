/*
 * Alignment mode flags that can be OR-ed: curve kinds use bits 0–1, view kinds bits 4–5.
 */
using System;

namespace BrareRio.Revit.Infra
{
    [Flags]
    public enum AlignmentMode
    {
        None = 0,
        Curve3D = 1 << 0,
        Curve2D = 1 << 1,
        PlanView = 1 << 4,
        Elevation = 1 << 5,
    }
}
