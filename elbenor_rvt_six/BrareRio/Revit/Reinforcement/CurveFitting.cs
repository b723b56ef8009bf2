using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Revit.Reinforcement;

using BrareRio.Revit;
using BrareRio.Revit.Geometry;

using BrareRio.Utils;
namespace BrareRio.Revit.Reinforcement
{
   /// <summary>
   /// Definition for curvefitting
   /// </summary>
   public struct CurveFitting
   {
      /// <summary>
      /// relative or absolute tolerances
      /// </summary>
      public bool IsRelative;
      /// <summary>
      /// curve fit tolerance
      /// </summary>
      public double Tol;
      /// <summary>
      /// if fillets should be considered in CurveFitting. 
      /// The minimum tol is the bending radius.
      /// <para>It's recommended for CurveExtension.</para>
      /// </summary>
      public bool IncludeFillet;
      /// <summary>
      /// If should try in-plane curve fitting
      /// </summary>
      public bool Try_InPlane;
      /// <summary>
      /// InPlane tolerance
      /// </summary>
      public double InPlane_Tol;
   }
}
