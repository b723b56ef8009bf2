using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    public partial class StructuralComponent
    {
        private partial class ComponentCurve
        {
            /// <summary>
            /// One loft form for each pair of consecutive loops of the row (the loops of one
            /// solid or void at successive stations). With createFromCurves a loop is lofted
            /// through model curves made from its curves instead of its references. Null when a
            /// segment cannot be lofted.
            /// </summary>
            private List<Form> createParametricGeometryBySegments(Document fDoc, List<SectionReference> section, bool isSolid, bool createFromCurves = false)
            {
                var forms = new List<Form>();
                foreach (var pair in section.Incremental((s0, s1) => new List<SectionReference> { s0, s1 }))
                {
                    var profiles = new ReferenceArrayArray();
                    foreach (var loop in pair)
                        profiles.Append(createFromCurves ? curveReferences(fDoc, loop) : loop.References);
                    try
                    {
                        forms.Add(fDoc.FamilyCreate.NewLoftForm(isSolid, profiles));
                    }
                    catch (Exception e)
                    {
                        BrareRio.Application.Instance.logError("Cannot create Loft Geometry by segments: " + e.Message);
                        return null;
                    }
                }
                return forms;
            }

            private static ReferenceArray curveReferences(Document fDoc, SectionReference loop)
            {
                var curves = loop.Mode.HasFlag(ReferenceExtractionMode.FamilyGeometry) ? loop.Curves.Select(cv => cv.CreateTransformed(loop.Xform)).ToList() : loop.Curves;
                var references = new ReferenceArray();
                createModelCurves(curves, fDoc, true).ForEach(mc => references.Append(mc.GeometryCurve.Reference));
                return references;
            }
        }
    }
}
