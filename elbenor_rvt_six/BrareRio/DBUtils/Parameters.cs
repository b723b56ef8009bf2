using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Reads the values of element parameters.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// The text of the element's shared parameter; false, and null, when the element has none.
        /// </summary>
        public static bool readParameter(Element element, SharedParameter.Parameter sharedParameter, out string value)
        {
            Parameter parameter = element.get_Parameter(SharedParameter.getParameterGUID(sharedParameter));
            value = parameter?.AsString();
            return parameter != null;
        }
    }
}
