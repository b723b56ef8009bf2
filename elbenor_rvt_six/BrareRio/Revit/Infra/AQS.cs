/*
 * Holds one shared static string; IsAQS is true when it is non-null and non-empty.
 */
namespace BrareRio.Revit.Infra
{
    internal class AQS
    {
        internal static string sof_rvt_aqs = null;
        internal static bool IsAQS { get { return !string.IsNullOrEmpty(sof_rvt_aqs); } }
    }
}
