/*
 * Change kinds as bit flags, so one value can carry several kinds of change combined with OR.
 */
using System;

namespace BrareRio.Revit.Infra
{
    [Flags]
    public enum ChangeType
    {
        None = 0,
        Axis = 0b1,
        Component = 0b10,
        SubStructure = 0b100,
        ShopDrawings = 0b1000,
        Modify = 0b10000,
        Reverse = 0b100000,
        Rehost = 0b1000000,
        Disconnect = 0b10000000,
        Create = 0b100000000,
        Delete = 0b1000000000,
        Refresh = 0b10000000000,
        Associated = 0b1000000000000,
        /// <summary>
        /// Rail is bit 16 plus the Associated bit 12, so a Rail change also tests as Associated;
        /// Constrained and BetweenPlacements use bits 17 and 18 the same way.
        /// </summary>
        Rail = 0b10001000000000000,
        Constrained = 0b100001000000000000,
        BetweenPlacements = 0b1000001000000000000,
        ComponentArray = 0b10000000000000,
        GirderSystem = 0b100000000000000
    }
}
