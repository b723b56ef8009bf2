/*
 * Bond schema with no fields, so a GenericReply serializes as an empty struct.
 */
using Bond;

namespace brarerio.model.fea
{
    [Schema]
    public class GenericReply
    {
        public GenericReply() : this("brarerio.model.fea.GenericReply", "GenericReply") {}

        protected GenericReply(string fullName, string name) {}
    };
}
