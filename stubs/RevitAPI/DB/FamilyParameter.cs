// Stand-in for the Revit API: a parameter of a family document, valued by each family type.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// IsReadOnly and IsReporting are always false in this stub, while Revit reports true for
    /// reporting parameters.
    /// </summary>
    public class FamilyParameter
    {
        internal FamilyParameter(Definition definition, StorageType storageType, bool isInstance)
        {
            Definition = definition;
            StorageType = storageType;
            IsInstance = isInstance;
        }

        public Definition Definition { get; }

        public StorageType StorageType { get; }

        public bool IsInstance { get; }

        internal readonly System.Collections.Generic.List<Parameter> m_associatedParameters = new System.Collections.Generic.List<Parameter>();

        public string Formula { get; internal set; }

        public bool IsDeterminedByFormula => !string.IsNullOrEmpty(Formula);

        public bool IsReadOnly => false;

        public bool IsReporting => false;
    }
}
