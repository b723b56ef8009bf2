/*
 * Orientation flags: X, Y and Z each have a local and a global bit in separate 4-bit groups,
 * rotations use bits 12–14, D-prefixed names alias the local bits and bare letters alias the
 * global ones.
 */
using System;

namespace BrareRio.Revit.Infra
{
    [Flags]
    public enum SubstructureElementOrientation
    {
        XLocal = 1 << 0,
        XGlobal = 1 << 1,
        YLocal = 1 << 4,
        YGlobal = 1 << 5,
        ZLocal = 1 << 8,
        ZGlobal = 1 << 9,
        RY = 1 << 12,
        RX = 1 << 13,
        RZ = 1 << 14,
        DX = XLocal,
        X = XGlobal,
        DY = YLocal,
        Y = YGlobal,
        DZ = ZLocal,
        Z = ZGlobal,
    }
}
