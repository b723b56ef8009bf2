/*
 * Axis category flags; Rail, Constrained and BetweenPlacements each include the Associated bit, so
 * HasFlag(Associated) is true for all three, and None and Default alias Undefined and Main.
 */
using System;

namespace BrareRio.Revit.Infra
{
    [Flags]
    public enum AxisCategory
    {
        Undefined = 0,
        Main = 1 << 0,
        Dependent = 1 << 1,
        Associated = 1 << 2,
        Rail = Associated | (1 << 4),
        Constrained = Associated | (1 << 5),
        BetweenPlacements = Associated | (1 << 6),
        None = Undefined,
        Default = Main
    }
}
