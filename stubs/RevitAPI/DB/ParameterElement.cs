// Stand-in for the Revit API: the element of a parameter defined in a document.
namespace Autodesk.Revit.DB
{
    public class ParameterElement : Element
    {
        private readonly Definition m_definition;

        internal ParameterElement(Definition definition)
        {
            m_definition = definition;
            Name = definition.Name;
        }

        public Definition GetDefinition() => m_definition;
    }
}
