using System;
using System.Xml.Serialization;
using brarerio.model.bridge;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Identifies a placement of an axis by its name (the placement id) and its uid, with the
    /// station it had. Stored with the definitions that refer to a placement.
    /// </summary>
    [Serializable]
    public class PlacementId
    {
        /// <summary>
        /// An empty id: neither name nor uid, so not valid.
        /// </summary>
        public PlacementId()
        {
        }

        public PlacementId(string name, string guid = null)
        {
            Name = name;
            Guid = guid;
        }

        /// <summary>
        /// A copy; a null source gives an empty id.
        /// </summary>
        public PlacementId(PlacementId other)
        {
            if (other != null)
                UpdateFrom(other);
        }

        public PlacementId(Placement placement)
        {
            if (placement != null)
                UpdateFrom(placement);
        }

        public PlacementId(PlacementItem item) : this(item.Name, item.Uid)
        {
            Station = item.Station;
        }

        internal PlacementId(BrareRio.Analysis.Placement placement) : this(placement.Id, placement.UId)
        {
            Station = placement.S;
        }

        public string Name { get; set; }

        public string Guid { get; set; }

        public double Station { get; set; }

        /// <summary>
        /// The local transformation of the placement the id was taken from; it is not stored.
        /// </summary>
        [XmlIgnore]
        public PlacementLocalXform Transform { get { return m_transform; } set { m_transform = value; } }

        [NonSerialized]
        private PlacementLocalXform m_transform;

        /// <summary>
        /// True when the id names a placement by name or by uid.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Name) || !string.IsNullOrEmpty(Guid);

        public void UpdateFrom(Placement placement)
        {
            Name = placement.id;
            Guid = placement.uid;
            Station = placement.station;
            Transform = placement.local_xform;
        }

        public void UpdateFrom(PlacementId other)
        {
            Name = other.Name;
            Guid = other.Guid;
            Station = other.Station;
            Transform = other.Transform;
        }

        public override bool Equals(object obj)
        {
            var other = obj as PlacementId;
            return !ReferenceEquals(other, null) && Name == other.Name && Guid == other.Guid;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ (Guid ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(PlacementId a, PlacementId b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(PlacementId a, PlacementId b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The placement's name, as shown in labels such as "P1-P2".
        /// </summary>
        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
