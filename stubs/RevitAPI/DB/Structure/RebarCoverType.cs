// Stand-in for the Revit API: a rebar cover type, with its cover distance.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarCoverType : ElementType
    {
        public double CoverDistance { get; set; }
    }
}
