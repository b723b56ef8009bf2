// Stand-in for the Revit API: the definition of a parameter that lives in a document.
namespace Autodesk.Revit.DB
{
    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, BuiltInParameter builtInParameter) : base(name)
        {
            BuiltInParameter = builtInParameter;
            Id = new ElementId((int)builtInParameter);
        }

        public BuiltInParameter BuiltInParameter { get; }
    }
}
