/*
 * Holds a placed family instance together with its substructure definition and bridge placement.
 */
using Autodesk.Revit.DB;
using BrareRio.Utils;
using Math = System.Math;

namespace BrareRio.Revit.Infra
{
	public class RelatedSubstructureComponent
	{
		public FamilyInstance Instance;
		public SubstructureDefinition Definition;
		public brarerio.model.bridge.Placement Placement;
	}
}
