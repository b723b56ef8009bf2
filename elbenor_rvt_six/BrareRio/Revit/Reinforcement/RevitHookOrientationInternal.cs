using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
namespace BrareRio.Revit.Reinforcement
{
   /// <summary>
   /// Internally revit implemented hook orientation.
   /// </summary>
   [Flags]
   public enum RevitHookOrientationInternal
   {
      /// <summary>
      /// Up, Right, Down, Left run in clockwise order; Invalid follows the four directions.
      /// </summary>
      Up = 0,
      Right = 1,
      Down = 2,
      Left = 3,
      Invalid = 4
   }
}
