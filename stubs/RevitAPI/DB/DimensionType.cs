// Stand-in for the Revit API: a type of dimensions.
namespace Autodesk.Revit.DB
{
    public class DimensionType : ElementType
    {
        private DimensionType() { }

        internal DimensionType(DimensionStyleType styleType) { StyleType = styleType; }

        public DimensionStyleType StyleType { get; private set; }

        internal override void copyTypeData(ElementType copy) => ((DimensionType)copy).StyleType = StyleType;
    }
}
