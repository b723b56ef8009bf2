// Stand-in for the Revit API: where an element is placed; moving or turning it moves the element.
namespace Autodesk.Revit.DB
{
    public abstract class Location
    {
        internal Element m_owner;

        internal abstract void transformBy(Transform transform);

        internal Location copy(Element owner)
        {
            var location = (Location)MemberwiseClone();
            location.m_owner = owner;
            return location;
        }

        public bool Move(XYZ translation)
        {
            m_owner.transformBy(Transform.CreateTranslation(translation));
            return true;
        }

        public bool Rotate(Line axis, double angle)
        {
            m_owner.transformBy(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            return true;
        }
    }
}
