using Autodesk.Revit.DB;

namespace BrareRio.DB
{
    /// <summary>
    /// The conversion between the analysis model's coordinate system and a Revit document: the
    /// document, the vertical direction of the model and the system its coordinates are given in.
    /// </summary>
    public class SystemConverter : ISystemConverter
    {
        private readonly Document m_document;
        private readonly XYZ m_up;
        private readonly CoordinateSystemType m_system;

        private SystemConverter(Document document, XYZ up, CoordinateSystemType system)
        {
            m_document = document;
            m_up = up;
            m_system = system;
        }

        public static SystemConverter create(Document document, XYZ up, CoordinateSystemType system)
        {
            return new SystemConverter(document, up, system);
        }
    }
}
