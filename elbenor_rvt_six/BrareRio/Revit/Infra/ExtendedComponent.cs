/*
 * Groups a related component with an interval and the solids making up its geometry.
 */
namespace BrareRio.Revit.Infra
{
  using System.Collections.Generic;
  using Autodesk.Revit.DB;

  public class ExtendedComponent
  {
    public RelatedComponent Component = null;
    public Interval Intrvl = null;
    public List<Solid> Geometry = null;
  }
}
