using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;

namespace BrareRio.Revit.Reinforcement
{
   /// <summary>
   /// An interface for extending a reinforcement
   /// </summary>
   public interface IReinforcementExtender
   {
      /// <summary>
      /// Should extend parallel rebars
      /// </summary>
      List<Rebar> extendParallely();
      /// <summary>
      /// Should extend transverse rebars
      /// </summary>
      List<Rebar> extendTransversely();
      /// <summary>
      /// Should distribute rebar containers in host
      /// </summary>
      List<RebarContainer> distributeRebarContainer();
   }
}
