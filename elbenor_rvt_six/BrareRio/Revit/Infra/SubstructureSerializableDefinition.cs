/*
 * Flat serializable copy of a substructure definition, with the placement id stored as separate
 * name and uid strings. Converting back rebuilds a SubstructureDefinition with the same values.
 */
using System;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
	[Serializable]
	public class SubstructureSerializableDefinition
	{
		public string Id;
		public string Uid;
		public string AxisId;
		public string FamilyName;
		public string SymbolName;
		public int SymbolId;
		public SubstructureElementOrientation Orientation;
		public double OffsetX;
		public double OffsetY;
		public double OffsetZ;
		public double Rotation;
		public bool CreateVertical;

		/// <summary>
		/// Recombines Id and Uid into a PlacementId and copies AxisId only. The resolved Axis
		/// object is left null, so it has to be looked up separately from AxisId.
		/// </summary>
		public SubstructureDefinition toSubstructureDefinition()
		{
			var __temp_object = this;
			var __result = new SubstructureDefinition
			{
				Id = new PlacementId(__temp_object.Id, __temp_object.Uid),
				FamilyName = __temp_object.FamilyName,
				SymbolName = __temp_object.SymbolName,
				SymbolId = __temp_object.SymbolId,
				Orientation = __temp_object.Orientation,
				OffsetX = __temp_object.OffsetX,
				OffsetY = __temp_object.OffsetY,
				OffsetZ = __temp_object.OffsetZ,
				Rotation = __temp_object.Rotation,
				CreateVertical = __temp_object.CreateVertical,
				AxisId = __temp_object.AxisId,

			};
			return __result;
		}
	}
}
