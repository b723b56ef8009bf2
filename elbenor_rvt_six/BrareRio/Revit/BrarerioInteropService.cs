/*
 * Reads the general language setting through a native control query.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Revit
{
	public class BrarerioInteropService
    {
        public static int getGeneralLanguage()
        {
            return Module1.sof_get_ctrl(102);
        }
    }

}
