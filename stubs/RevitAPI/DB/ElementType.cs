// Stand-in for the Revit API: a type of elements.
namespace Autodesk.Revit.DB
{
    public class ElementType : Element
    {
        /// <summary>A new type of the same kind in the document, with the name and this type's own data.</summary>
        public ElementType Duplicate(string name)
        {
            var copy = (ElementType)System.Activator.CreateInstance(GetType(), true);
            copyTypeData(copy);
            copy.Name = name;
            return Document.add(copy);
        }

        /// <summary>Gives the copy the data of this kind of type.</summary>
        internal virtual void copyTypeData(ElementType copy) { }

        public virtual string FamilyName => "";
    }
}
