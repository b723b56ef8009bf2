using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;

namespace BrareRio.Revit.Reinforcement
{
   /// <summary>
   /// Definition of parallel rebar create
   /// </summary>
   public struct ParallelRfcDef
   {
      /// <summary>
      /// Rebar distribution rule
      /// </summary>
      public RebarDistributionRule Layout;
      /// <summary>
      /// whether to create
      /// </summary>
      public bool Create;
      /// <summary>
      /// If it is perpendicular to curve path
      /// </summary>
      public bool Orthogonal2Path;
   }
}
