using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class Vector3
    {
        public Vector3() : this("brarerio.model.geometry.Vector3", "Vector3") {}

        protected Vector3(string fullName, string name) {}
    };
}
