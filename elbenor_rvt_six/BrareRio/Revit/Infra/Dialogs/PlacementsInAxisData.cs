/*
 * Supplies the row model, table control and container data for a table of bridge placements along
 * an axis. Each row wraps a model Placement and registers per-column validators and converters by
 * property name. The control fills blank ids with unused numbers before the base update runs. The
 * container's RawData gathers the rows' placements and stamps each one with the chosen placement
 * orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using BrareRio.Utils;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class PlacementsInAxisTableContent : TableDataBase<brarerio.model.bridge.Placement>
    {
        public PlacementsInAxisTableContent()
        {
            // Reflects over the runtime type's public properties and registers, by property name,
            // a validation rule and/or a converter: Station gets a station rule and a length
            // converter, Id the placement id rule, Type an enum converter, and the four angle
            // columns an angle format rule.
            Type type = GetType();
            PropertyInfo[] Props = type.GetProperties();
            foreach (var prop in Props)
            {
                switch (prop.Name)
                {
                    case "Station":
                        m_validationRules[prop.Name] = new StationValidationRule(getUnits());
                        m_converters[prop.Name] = new ValuetoLengthConverter(getUnits());
                        break;
                    case "Id":
                        m_validationRules[prop.Name] = new PlacementIdValidationRule();
                        break;
                    case "Type":
                        m_converters[prop.Name] = new EnumToStringConverter<brarerio.model.bridge.Type>();
                        break;
                    case "GlobalDirection":
                    case "RotationX":
                    case "RotationY":
                    case "RotationZ":
                        m_validationRules[prop.Name] = new AngleFormatValidationRule(getUnits());
                        break;
                }
            }
            // Each new row receives a fresh GUID uid; this relies on m_raw already existing when
            // this constructor runs.
            m_raw.uid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Index sets the column order and Id the resource key of the column header; here only
        /// Station is marked sortable.
        /// </summary>
        [PropertyContext(Index = 0, Id = @"SIX_PLACEMENT_ALIGNMENT_STATION", Sortable = true)]
        public double Station
        {
            get { return m_raw.station; }
            set { m_raw.station = value; OnPropertyChanged("Station"); }
        }

        [PropertyContext(Index = 1, Id = @"SIX_PLACEMENT_ALIGNMENT_ID")]
        public string Id
        {
            get { return m_raw.id; }
            set { m_raw.id = value; OnPropertyChanged("Id"); }
        }

        [PropertyContext(Index = 2, Id = @"SIX_PLACEMENT_ALIGNMENT_TYPE")]
        public brarerio.model.bridge.Type Type
        {
            get { return m_raw.type; }
            set { m_raw.type = value; OnPropertyChanged("Type"); }
        }

        [PropertyContext(Index = 3, Id = @"SIX_PLACEMENT_ALIGNMENT_GLOBAL_DIRECTION")]
        public string GlobalDirection
        {
            get { return getAngle(m_raw.layout_direction); }
            // ang starts null, and whatever setAngle leaves in it, null included, replaces the
            // stored direction; the notification is raised either way. The rotation setters below
            // follow the same pattern.
            set { double? ang = null; setAngle(value, ref ang); m_raw.layout_direction = ang; OnPropertyChanged("GlobalDirection"); }
        }

        [PropertyContext(Index = 4, Id = @"SIX_PLACEMENT_ALIGNMENT_ROTATION_X")]
        public string RotationX
        {
            get { return getAngle(m_raw.local_xform.x); }
            set { double? ang = null; setAngle(value, ref ang); m_raw.local_xform.x = ang; OnPropertyChanged("RotationX"); }
        }

        [PropertyContext(Index = 5, Id = @"SIX_PLACEMENT_ALIGNMENT_ROTATION_Y")]
        public string RotationY
        {
            get { return getAngle(m_raw.local_xform.y); }
            set { double? ang = null; setAngle(value, ref ang); m_raw.local_xform.y = ang; OnPropertyChanged("RotationY"); }
        }

        [PropertyContext(Index = 6, Id = @"SIX_PLACEMENT_ALIGNMENT_ROTATION_Z")]
        public string RotationZ
        {
            get { return getAngle(m_raw.local_xform.z); }
            set { double? ang = null; setAngle(value, ref ang); m_raw.local_xform.z = ang; OnPropertyChanged("RotationZ"); }
        }

    }

    public class PlacementsInAxisTableControl : GenericTableControl<PlacementsInAxisTableContent>
    {
        public PlacementsInAxisTableControl() : base() { }

        protected override void Update(System.ComponentModel.PropertyChangedEventArgs args = null)
        {
            // The flag turns nested Update calls into no-ops while ids are being assigned, for
            // example if setting Id below triggers another update. The flag is cleared before
            // base.Update runs.
            if (m_isUpdating) return;
            try
            {
                m_isUpdating = true;
                checkItemsInContent();
            }
            finally
            {
                m_isUpdating = false;
            }
            base.Update(null);
        }

        private void checkItemsInContent()
        {
            if (Data.Content == null) return;
            if (!Data.Content.Any(it => string.IsNullOrWhiteSpace(it.Id))) return; // nothing to do?

            int nextId = 0;
            if (Data.Content.Any())
            {
                // The start value is raised past every numeric id. Example: ids "5", "", "abc"
                // give Count 3, so nextId starts at 3; "5" parses and raises it to 6; the blank
                // row then becomes "6". Non-numeric ids are ignored.
                nextId = Data.Content.Count; // larger than count: guaranteed to be unused
                foreach (var line in Data.Content)
                {
                    if (int.TryParse(line.Id, out int id))
                    {
                        nextId = id >= nextId ? id + 1 : nextId;
                    }
                }
            }
            // fix empty ids
            foreach (var line in Data.Content.Where(it => string.IsNullOrWhiteSpace(it.Id)))
            {
                line.Id = string.Format("{0}", nextId++);
            }
        }
    }

    [Serializable()]
    public class PlacementsInAxisData : AxisComponentData<PlacementsInAxisTableContent, List<brarerio.model.bridge.Placement>>
    {
        public static readonly string Sof_Key = "BRARERIO_PLACEMENTS_IN_AXIS_DATA";
        /// <summary>
        /// Placement mode
        /// </summary>
        private brarerio.model.bridge.PlacementOrientation m_placementMode;
        public brarerio.model.bridge.PlacementOrientation PlacementMode
        {
            get { return m_placementMode; }
            set { m_placementMode = value; OnPropertyChanged("PlacementMode"); }
        }
        /// <summary>
        /// Together with VerticalPlacements, this gives two boolean views of m_placementMode for a
        /// pair of options. Setting either one writes ORTHOGONAL or VERTICAL and notifies both
        /// names.
        /// </summary>
        public bool OrthogonalPlacements // orthogonal
        {
            get { return m_placementMode == brarerio.model.bridge.PlacementOrientation.ORTHOGONAL; }
            set { m_placementMode = value ? brarerio.model.bridge.PlacementOrientation.ORTHOGONAL : brarerio.model.bridge.PlacementOrientation.VERTICAL; OnPropertyChanged("OrthogonalPlacements"); OnPropertyChanged("VerticalPlacements"); }
        }
        public bool VerticalPlacements
        {
            get { return m_placementMode == brarerio.model.bridge.PlacementOrientation.VERTICAL; }
            set { OrthogonalPlacements = value ? false : true; }
        }

        private bool m_createPlacementRepresentation;

        public bool CreatePlacementRepresentation
        {
            get { return m_createPlacementRepresentation; }
            set { m_createPlacementRepresentation = value; OnPropertyChanged("CreatePlacementRepresentation"); }
        }

        /// <summary>
        /// The class constructor
        /// </summary>
        internal PlacementsInAxisData()
        {
            m_placementMode = brarerio.model.bridge.PlacementOrientation.ORTHOGONAL;
            m_createPlacementRepresentation = true;
        }

        public override List<brarerio.model.bridge.Placement> RawData()
        {
            // The same list instance is cleared and refilled on each call, so a list returned
            // earlier also shows the latest contents.
            m_raw.Clear();
            Parameters.Content.ForEach(it =>
            {
                var p = it.RawData();
                // Every placement carries the container-wide orientation, overriding whatever the
                // row set.
                p.default_orientation = m_placementMode;
                m_raw.Add(p);
            });
            return m_raw;
        }
    }
}
