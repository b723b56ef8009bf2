/*
 * Describes one substructure element on a bridge axis: its family and symbol, orientation, XYZ
 * offsets, rotation and vertical-creation flag. It can be converted into a serializable form,
 * which is rebuilt by SubstructureSerializableDefinition.toSubstructureDefinition.
 */
using System;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
	public class SubstructureDefinition
	{
		public PlacementId Id;
		public string AxisId;
		public brarerio.model.bridge.Axis Axis;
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
		/// Splits the PlacementId into its Name and Guid strings. The axis id uses the Axis
		/// object's uid when Axis is set, and falls back to the stored AxisId when Axis is null.
		/// </summary>
		public SubstructureSerializableDefinition asSerializable()
		{
			var __temp_object = this;
			var __result = new SubstructureSerializableDefinition
			{
				Id = __temp_object.Id.Name,
				Uid = __temp_object.Id.Guid,
				AxisId = __temp_object.Axis ?.uid ?? __temp_object.AxisId,
				FamilyName = __temp_object.FamilyName,
				SymbolName = __temp_object.SymbolName,
				SymbolId = __temp_object.SymbolId,
				Orientation = __temp_object.Orientation,
				OffsetX = __temp_object.OffsetX,
				OffsetY = __temp_object.OffsetY,
				OffsetZ = __temp_object.OffsetZ,
				Rotation = __temp_object.Rotation,
				CreateVertical = __temp_object.CreateVertical
			};
			return __result;
		}
	}
}
