using brarerio.model.bridge;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using BrareRio.Revit;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BrareRio.Revit.Infra.Dialogs
{    
    public class SubstructureCreatorData : FamilyInteractionData
    {
        /// <summary>
        /// Constants
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_SUBSTRUCTURE_CREATOR_DATA";

        #region Members
        private Autodesk.Revit.DB.Units m_units;
        private bool m_alwaysVertical;

        // numeric values
        private double m_rotationAngle;
        private double m_OffsetX;
        private double m_OffsetY;
        private double m_OffsetZ;

        private SubstructureElementOrientation m_orientation;


        /// <summary>
        /// Retrieves or sets the axis.
        /// </summary>
        public Axis Axis
        {
            get;
            set;
        }
        /// <summary>
        /// Retrieves or sets the table data items.
        /// </summary>
        public SimpleTableData<SubstructureTableContent> SubstructureData
        {
            get;
            set;
        }
        /// <summary>
        /// Retrieves or sets the Placement id.
        /// </summary>
        public PlacementId Id
        {
            get;
            set;
        }
        private ObservableCollection<PlacementItem> m_placements = new ObservableCollection<PlacementItem>();
        #endregion Members
        #region Constructor
        /// <summary>
        /// default constructor.
        /// </summary>
        internal SubstructureCreatorData()

        {
            m_units = Application.Instance.RevitDocument.GetUnits();
            m_placements = new ObservableCollection<PlacementItem>();
            // By default all three axes are local and rotation is about Z.
            m_orientation = SubstructureElementOrientation.XLocal | SubstructureElementOrientation.YLocal | SubstructureElementOrientation.ZLocal | SubstructureElementOrientation.RZ;
            // Starts with an axis marked invalid until load assigns a real one.
            this.Axis = new brarerio.model.bridge.Axis() { uid = AxisModeler.InvalidId };
            SubstructureData = new SimpleTableData<SubstructureTableContent>();
            Id = new PlacementId();
            // New elements are created vertical unless a loaded definition says otherwise.
            m_alwaysVertical = true;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Retrieves or sets the reference element for the substructure.
        /// </summary>
        public Autodesk.Revit.DB.Element ReferenceElement
        {
            get;
            set;
        }


        /// <summary>
        /// Retrieves or sets whether the element should be created always vertical (only valid for columns).
        /// </summary>
        public bool AlwaysVertical
        {
            get {
                return m_alwaysVertical;
            }
            set
            {
                m_alwaysVertical = value;
                OnPropertyChanged(nameof(AlwaysVertical));
            }
        }
        /// <summary>
        /// Retrieves the raw value for the rotation angle.
        /// </summary>
        public double RotationAngleValue
        {
            get
            {
                return m_rotationAngle;
            }
        }
        /// <summary>
        /// Retrieves or sets the String representation of the rotation angle
        /// </summary>
        public string RotationAngle
        {
            get
            {
                // The text shown depends on the project's angle units; the raw value kept in the
                // field is used in RawData.
                return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Angle, m_rotationAngle, true, true);
            }
            set
            {
                // When parsing fails the field keeps its value. The change is raised even then,
                // so the box shows the formatted stored value again.
                if (UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Angle, value, out double angle))
                    m_rotationAngle = angle;
                OnPropertyChanged(nameof(RotationAngle));
            }
        }

        /// <summary>
        /// retrieves the raw value for the OffsetX
        /// </summary>
        public double OffsetXValue
        {
            get
            {
                return m_OffsetX;
            }
        }

        /// <summary>
        /// Retrieves or sets the String representation of the offset in X direction.
        /// </summary>
        public string OffsetX
        {
            get
            {
                // Length offsets use the same format-and-parse pattern as the angle, with project
                // length units.
                return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, m_OffsetX, true, true);
            }
            set
            {
                if (UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out double offset))
                    m_OffsetX = offset;
                OnPropertyChanged(nameof(OffsetX));
            }
        }
        /// <summary>
        /// retrieves the raw value for the offset in Y direction.
        /// </summary>
        public double OffsetYValue
        {
            get
            {
                return m_OffsetY;
            }
        }

        /// <summary>
        /// Retrieves or sets the string representation of the offset in Y direction.
        /// </summary>
        public string OffsetY
        {
            get
            {
                return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, m_OffsetY, true, true);
            }
            set
            {
                if (UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out double offset))
                    m_OffsetY = offset;
                OnPropertyChanged(nameof(OffsetY));
            }
        }
        /// <summary>
        /// Retrieves the raw value for the offset in Z direction
        /// </summary>
        public double OffsetZValue
        {
            get
            {
                return m_OffsetZ;
            }
        }
        /// <summary>
        /// Retrieves or sets the string representation of the Z offset.
        /// </summary>
        public string OffsetZ
        {
            get
            {
                return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, m_OffsetZ, true, true);
            }
            set
            {
                if (UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out double offset))
                    m_OffsetZ = offset;
                OnPropertyChanged(nameof(OffsetZ));
            }
        }
        /// <summary>
        /// Retrieves or sets the placement data.
        /// </summary>
        public ObservableCollection<PlacementItem> Placements
        {
            get
            {
                return m_placements;
            }
            set
            {
                m_placements = value;
                OnPropertyChanged(nameof(Placements));
            }
        }
        /// <summary>
        /// Retrieves or sets whether rotation around x axis should be applied.
        /// </summary>
        public bool RotationAxisX
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.RX);
            }
            set
            {
                //clear the other rotation flags before setting this one
                m_orientation &= ~(SubstructureElementOrientation.RY | SubstructureElementOrientation.RZ);
                m_orientation |= SubstructureElementOrientation.RX;
                // All three are raised because one setter changes the other two flags.
                OnPropertyChanged(nameof(RotationAxisX));
                OnPropertyChanged(nameof(RotationAxisY));
                OnPropertyChanged(nameof(RotationAxisZ));
            }
        }
        /// <summary>
        /// Retrieves or sets whether rotation around y axis should be applied.
        /// </summary>
        public bool RotationAxisY
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.RY);
            }
            set
            {
                //clear the other rotation flags before setting this one
                m_orientation &= ~(SubstructureElementOrientation.RX | SubstructureElementOrientation.RZ);
                m_orientation |= SubstructureElementOrientation.RY;
                OnPropertyChanged(nameof(RotationAxisX));
                OnPropertyChanged(nameof(RotationAxisY));
                OnPropertyChanged(nameof(RotationAxisZ));
            }
        }
        /// <summary>
        /// Retrieves or sets whether rotation around z axis should be applied.
        /// </summary>
        public bool RotationAxisZ
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.RZ);
            }
            set
            {
                //clear the other rotation flags before setting this one
                m_orientation &= ~(SubstructureElementOrientation.RX | SubstructureElementOrientation.RY);
                m_orientation |= SubstructureElementOrientation.RZ;
                OnPropertyChanged(nameof(RotationAxisX));
                OnPropertyChanged(nameof(RotationAxisY));
                OnPropertyChanged(nameof(RotationAxisZ));
            }
        }

        /// <summary>
        /// Retrieves or sets whether the element is using the local z axis of the alignment
        /// </summary>
        public bool SysLocalZ
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.ZLocal);
            }
            set
            {
                //clear the opposite flag before setting this one
                m_orientation &= ~SubstructureElementOrientation.ZGlobal;
                m_orientation |= SubstructureElementOrientation.ZLocal;
                OnPropertyChanged(nameof(SysLocalZ));
                OnPropertyChanged(nameof(SysGlobalZ));
            }
        }
        /// <summary>
        /// Retrieves or sets whether the element is using global Z axis
        /// </summary>
        public bool SysGlobalZ
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.ZGlobal);
            }
            set
            {
                //clear the opposite flag before setting this one
                m_orientation &= ~SubstructureElementOrientation.ZLocal;
                m_orientation |= SubstructureElementOrientation.ZGlobal;
                OnPropertyChanged(nameof(SysLocalZ));
                OnPropertyChanged(nameof(SysGlobalZ));
            }
        }

        /// <summary>
        /// Retrieves or sets whether the element is using the local y axis of the alignment
        /// </summary>
        public bool SysLocalY
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.YLocal);
            }
            set
            {
                //clear the opposite flag before setting this one
                m_orientation &= ~SubstructureElementOrientation.YGlobal;
                m_orientation |= SubstructureElementOrientation.YLocal;
                OnPropertyChanged(nameof(SysLocalY));
                OnPropertyChanged(nameof(SysGlobalY));
            }
        }
        /// <summary>
        /// Retrieves or sets whether the element is using global Y axis
        /// </summary>
        public bool SysGlobalY
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.YGlobal);
            }
            set
            {
                //clear the opposite flag before setting this one
                m_orientation &= ~SubstructureElementOrientation.YLocal;
                m_orientation |= SubstructureElementOrientation.YGlobal;
                OnPropertyChanged(nameof(SysLocalY));
                OnPropertyChanged(nameof(SysGlobalY));
            }
        }

        /// <summary>
        /// Retrieves or sets whether the element is using the local x axis of the alignment
        /// </summary>
        public bool SysLocalX
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.XLocal);
            }
            set
            {
                //clear the opposite flag before setting this one
                m_orientation &= ~SubstructureElementOrientation.XGlobal;
                m_orientation |= SubstructureElementOrientation.XLocal;
                OnPropertyChanged(nameof(SysLocalX));
                OnPropertyChanged(nameof(SysGlobalX));
            }
        }
        /// <summary>
        /// Retrieves or sets whether the element is using global X axis
        /// </summary>
        public bool SysGlobalX
        {
            get
            {
                return m_orientation.HasFlag(SubstructureElementOrientation.XGlobal);
            }
            set
            {
                //clear the opposite flag before setting this one
                m_orientation &= ~SubstructureElementOrientation.XLocal;
                m_orientation |= SubstructureElementOrientation.XGlobal;
                OnPropertyChanged(nameof(SysLocalX));
                OnPropertyChanged(nameof(SysGlobalX));
            }
        }
        #endregion
        #region Methods


        /// <summary>
        /// Retrieves the set values as a Substructure definition.
        /// </summary>
        public SubstructureDefinition RawData()
        {
            // SelectedFamily must be set before this is called, because it is used without a null
            // check.
            SubstructureDefinition result = new SubstructureDefinition()
            {
                Axis = Axis,
                Id = Id,
                FamilyName = SelectedFamily.FamilyName,
                SymbolName = SelectedFamily.Name,
                SymbolId = SelectedFamily.Id.IntegerValue,
                OffsetX = OffsetXValue,
                OffsetY = OffsetYValue,
                OffsetZ = OffsetZValue,
                Rotation = RotationAngleValue,
                Orientation = m_orientation,
                CreateVertical = m_alwaysVertical
            };
            return result;
        }

        /// <summary>
        /// Initializes the class with values based on a existing definition
        /// </summary>
        /// <param name="ixDef">Substructure data holding the definition, placement ids and reference element.</param>
        public void load(IxSubstructureWindow.IxSubstructureData ixDef)
        {
            // A missing definition, axis or Id is replaced by empty objects, so the steps below do
            // not hit null for those.
            SubstructureDefinition definition = checkConsistency(ixDef.Definition);
            Id.UpdateFrom(definition.Id);
            Axis = definition.Axis;
            m_OffsetX = definition.OffsetX;
            m_OffsetY = definition.OffsetY;
            m_OffsetZ = definition.OffsetZ;
            // The backing fields are written directly, so the string properties raise no change
            // notifications here.
            m_rotationAngle = definition.Rotation;
            m_orientation = definition.Orientation;
            m_alwaysVertical = definition.CreateVertical;
            Placements.Clear();
            // Placements are added in ascending station order.
            foreach (var item in IxSubstructureWindow.toPlacementItem(InfraExtension.getAxisName(definition.Axis),
                definition.Axis.placements.OrderBy((pl) => pl.station), ixDef.PlacementIds))
            {

                Placements.Add(item);
            }
            ReferenceElement = ixDef.RefElement;
        }

        /// <summary>
        /// Check consistency. Ensures that axis and placement data.
        /// </summary>
        /// <param name="source">Defintiion to check for consistency</param>
        /// <returns>Substructure definition with capabilities for axis and placement Ids.</returns>
        private SubstructureDefinition checkConsistency(SubstructureDefinition source)
        {
            if(source == null)
            {
                return new SubstructureDefinition()
                {
                    Axis = new Axis(),
                };
            }
            if(source.Axis == null)
            {
                source.Axis = new Axis();
            }
            if(source.Id == null)
            {
                source.Id = new PlacementId();
            }
            return source;
        }
        /// <summary>
        /// Internal coordination function in order to retrieve project units.
        /// </summary>
        /// <returns>Units</returns>
        private Autodesk.Revit.DB.Units getUnits()
        {
            // Units are read again only if they are still null. They are cached for the lifetime
            // of this object, so later changes to the project units are not picked up.
            if (m_units == null)
            {
                m_units = Application.Instance.RevitDocument.GetUnits();
            }
            return m_units;
        }
        #endregion
     
    }
}
