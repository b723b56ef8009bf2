using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class CoordinateSystem
    {
        public CoordinateSystem() : this("brarerio.model.geometry.CoordinateSystem", "CoordinateSystem") {}

        protected CoordinateSystem(string fullName, string name) {}
    };
}
