using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using BrareRio.Revit.Geometry;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The members of InfraExtension that its callers use in extension form where the first
    /// part has none.
    /// </summary>
    internal static partial class InfraExtension
    {
        /// <summary>
        /// The unit type of a variable's unit id.
        /// </summary>
        public static UnitType getUnitType(this int unit)
        {
            return getUnitType((sof.units.UnitId)unit);
        }

        /// <summary>
        /// The section of profile curves taken from the family document.
        /// </summary>
        public static ElevationSection defineSectionFromProfile(this Document familyDocument, List<Curve> curves)
        {
            return curves.defineSectionFromProfile();
        }

        /// <summary>
        /// The repeater an element was created by (StructuralComponentRepeater.ReadRepeatData).
        /// </summary>
        public static ComponentRepeaterDefinition ReadRepeatData(this Element element)
        {
            return StructuralComponentRepeater.ReadRepeatData(element);
        }

        /// <summary>
        /// The repeater and the component of a repeated item
        /// (StructuralComponentRepeater.ReadRepeatItemData).
        /// </summary>
        public static (ComponentRepeaterDefinition, ComponentDefinition) ReadRepeatItemData(this Element element)
        {
            return StructuralComponentRepeater.ReadRepeatItemData(element);
        }

        /// <summary>
        /// The form's profiles, each the poly curve through the curves its references name.
        /// </summary>
        public static List<PolyCurve> GetProfiles(this Form form)
        {
            var res = new List<PolyCurve>();
            for (int i = 0; i < form.ProfileCount; ++i)
            {
                var curves = new List<Curve>();
                foreach (Reference reference in form.get_CurveLoopReferencesOnProfile(i, 0))
                {
                    var geometry = form.Document.GetElement(reference)?.GetGeometryObjectFromReference(reference);
                    var curve = geometry as Curve ?? (geometry as Edge)?.AsCurve();
                    if (curve != null)
                        curves.Add(curve);
                }
                var profile = PolyCurve.create(curves);
                if (profile != null)
                    res.Add(profile);
            }
            return res;
        }

        /// <summary>
        /// Makes the Revit main window the owner of the dialog.
        /// </summary>
        public static void setRevitAsOwner(this Window window)
        {
            WindowHandle.setRevitAsOwner(window);
        }
    }
}
