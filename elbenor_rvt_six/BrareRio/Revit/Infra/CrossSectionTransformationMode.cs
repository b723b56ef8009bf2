/*
 * Cross-section transformation flags; FullMatrixTransformation has the same value as Rotation (1).
 */
using System;

namespace BrareRio.Revit.Infra
{
    [Flags]
    public enum CrossSectionTransformationMode
    {
        Udeformed = 0,
        Rotation = 1,
        Shear = 2,
        Interpolate = 16,
        AtPlacements = 32,
        FullMatrixTransformation = Rotation,
    }
}
