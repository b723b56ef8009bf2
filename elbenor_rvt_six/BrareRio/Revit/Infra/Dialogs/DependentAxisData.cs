/*
 * Holds editable dependent-axis settings for binding, with change notification raised only for Id,
 * and converts them into a DependentAxisDefinition whose offset map has U and V entries taken from
 * the two variables, linked to Parent.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using brarerio.model.bridge;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static BrareRio.Revit.Infra.DependentAxisDefinition;

namespace BrareRio.Revit.Infra.Dialogs
{
	public class DependentAxisData : INotifyPropertyChanged
	{
		private string m_id;

		public string Id
		{
			get => m_id;
			set
			{
				m_id = value;
				OnPropertyChanged();
			}
		}

		public AxisVariableData VariableU { get; set; } = new AxisVariableData();

		public AxisVariableData VariableV { get; set; } = new AxisVariableData();

		internal DependentAxisData()
		{

		}

		public Axis Parent { get; set; }

		/// <summary>
		/// Parent must be set before calling, since its uid is read directly and a null Parent
		/// throws NullReferenceException.
		/// </summary>
		public DependentAxisDefinition RawData()
		{
			Dictionary<OffsetDirection, Variable> offsets = new Dictionary<OffsetDirection, Variable>();
			offsets[OffsetDirection.U] = VariableU.RawData();
			offsets[OffsetDirection.V] = VariableV.RawData();

			DependentAxisDefinition res = new DependentAxisDefinition()
			{
				Id = m_id,
				Offsets = offsets,
				Axis = Parent,
				AxisId = Parent.uid
			};

			return res;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName supplies the calling property's name, so the Id setter reports "Id".
		/// </summary>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		public static readonly string Sof_Key = "BRARERIO_DEPENDENT_AXIS_DATA";
	}
}
