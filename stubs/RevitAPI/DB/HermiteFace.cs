// Stand-in for the Revit API: a curved face, known here by its type only.
namespace Autodesk.Revit.DB
{
    public abstract class HermiteFace : Face
    {
    }
}
