/*
 * Holds the state of one model interaction: the active Revit document, three DirectShape slots, an
 * image and a flag set for the view mode. Mode3D and Mode2D read and write the Curve3D and Curve2D
 * bits of that one field, and the Mode3D setter keeps exactly one of them set without touching
 * other flags. Property changes raise PropertyChanged for WPF bindings.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows.Media;
using System.ComponentModel;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Settings and teporary data used for input
    /// </summary>
    public class ModelInteractionData : INotifyPropertyChanged
    {
        public static readonly string Sof_Key = "BRARERIO_MODEL_INTERACTION_DATA";
        internal ModelInteractionData()
        {
            ActiveDocument = null;
            Host = null;
            // Assigned to the field, so no change notification is raised during construction; with
            // None, both Mode3D and Mode2D read false.
            m_viewMode = Mode.None;
        }

        public ImageSource ImageSource { get; set; }

        public Document ActiveDocument { get; set; }

        public DirectShape Host { get; set; }

        public DirectShape Annotations { get; set; }

        public DirectShape AdditionalGeometry { get; set; }

        /// <summary>
        /// Flags combine bitwise; for example, PlanView | Curve2D is 18, and Variables is 1
        /// &lt;&lt; 10 = 1024.
        /// </summary>
        [Flags]
        public enum Mode
        {
            None = 0,

            Curve3D = 1,

            Curve2D = 2,

            PlanView = 16,

            Elevation = 32,

            Placements = 64,

            OffsetU = 256,

            OffsetV = 512,

            Variables = 1 << 10,
        }

        private Mode m_viewMode;

        public Mode ViewMode
        {
            get { return m_viewMode; }
            set
            {
                m_viewMode = value;
                // Only "ViewMode" is announced here; bindings on Mode3D or Mode2D are not notified
                // of a change made through this setter.
                NotifyPropertyChanged("ViewMode");
            }
        }

        public bool Mode3D
        {
            get { return m_viewMode.HasFlag(Mode.Curve3D); }
            set
            {
                // Example: from 18 (PlanView | Curve2D), setting true clears bit 2 to get 16, then
                // sets bit 1 to get 17.
                if (value)
                {
                    m_viewMode &= ~Mode.Curve2D;
                    m_viewMode |= Mode.Curve3D;
                }
                else
                {
                    m_viewMode &= ~Mode.Curve3D;
                    m_viewMode |= Mode.Curve2D;
                }
                NotifyPropertyChanged("Mode3D");
                NotifyPropertyChanged("Mode2D");
            }
        }
        public bool Mode2D
        {
            get { return m_viewMode.HasFlag(Mode.Curve2D); }
            // Setting false therefore switches to Curve3D, and the Mode3D setter raises both
            // notifications.
            set { Mode3D = !value; } 
        }

        /// <summary>
        /// Keeps the delegate list out of serialization of the event's backing field.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
