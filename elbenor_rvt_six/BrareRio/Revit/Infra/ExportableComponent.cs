/*
 * Wraps a structural component as an exportable item that hands out its placements, name, material
 * id and section key and writes its text definition lines. Both definition lines take their axis
 * reference from the component's axis id through decodeAxisId. DefineSectionFromProfile turns the
 * component's parametric sections into an ExportableParametricSection.
 */
using System.Linq;
using System.Runtime.Remoting;
using System.Text;

namespace BrareRio.Revit.Infra
{
    class ExportableComponent : ICabdExportable
    {
        private readonly Autodesk.Revit.DB.Document m_document;
        private readonly StructuralComponent m_component;

        public ExportableComponent(Autodesk.Revit.DB.Document rvtdoc, StructuralComponent component)
        {
            m_document = rvtdoc;
            m_component = component;
        }

        public brarerio.model.bridge.Placement PlacementAtStart { get { return m_component.PlacementAtStart; } }
        public brarerio.model.bridge.Placement PlacementAtEnd { get { return m_component.PlacementAtEnd; } }

        public string Name { get { return m_component.Name; } }
        /// <summary>
        /// A value of -1 means the component options carry no material; otherwise this is the
        /// integer value of the material's element id.
        /// </summary>
        public int MaterialId { get { return m_component.Options.Material?.Id.IntegerValue ?? -1; } }

        public double InterpolationDistance { get => m_component.InterpolationDistance; }


        public string GetBrarerioDefinition(params int[] parameters)
        {
            // Fewer than four values give an empty string, and values after the fourth are
            // ignored.
            if (parameters.Length < 4)
                return string.Empty;

            return GetBrarerioDefinition(parameters[0], parameters[1], parameters[2], parameters[3]);
        }

        public string GetBrarerioDefinition(int sln, int secId, int aPt, int ePt)
        {
            var sb = new StringBuilder();
            var refChar = m_component.Axis.id.decodeAxisId();
            // For sln 1, secId 5, aPt 10 and ePt 20 this writes SLN 1 NPA 10 NPE 20 REF '<decoded
            // axis>' SNO 5, followed by a blank line.
            sb.AppendLine(string.Format("SLN {0} NPA {1} NPE {2} REF '{3}' SNO {4}", sln, aPt, ePt, refChar, secId));
            sb.AppendLine();
            return sb.ToString();
        }

        public string GetTestDefinition()
        {
            return "SLN 9999 SDIV 1[m] REF '" + m_component.Axis.id.decodeAxisId() + "' SNO 99 GRP 100 SLN XFLG L";
        }

        public string GetSectionKey()
        {
            return m_component.Name + "_" + m_component.Options.ProfileTypeName;
        }

        public string GetComponentName()
        {
            return m_component.Options.Name;
        }
        
        public ExportableParametricSection DefineSectionFromProfile()
        {
            var elevationSections = m_component.DefineParametricSections();
            // A null result still yields an empty section rather than null. A single set goes to
            // the one-list overload and several sets go to the multi-set overload, and either of
            // those can return null.
            if (elevationSections == null)
                return ExportableParametricSection.CreateSection();

            if (elevationSections.Count == 1)
                return ExportableParametricSection.CreateSection(elevationSections.First());

            return ExportableParametricSection.CreateSection(elevationSections);
        }


    }
}
