/*
 * Bond schema with no fields, so a Polygon serializes as an empty struct.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class Polygon
    {
        public Polygon() : this("brarerio.model.geometry.Polygon", "Polygon") {}

        protected Polygon(string fullName, string name) {}
    };
}
