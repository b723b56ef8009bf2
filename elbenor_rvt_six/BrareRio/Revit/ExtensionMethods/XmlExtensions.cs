/*
 * Copies every node of an XmlNodeList into a new List<XmlNode> by index, in order; an empty node
 * list gives an empty list.
 */
using System.Collections.Generic;
using System.Xml;

namespace BrareRio.Revit.ExtensionMethods
{
    /**
     * \addtogroup BridgeCppAddin
     * @{
     */

    public static class XmlExtensions
    {
        public static List<XmlNode> ToList(this XmlNodeList set)
        {
            var list = new List<XmlNode>();
            for (var i = 0; i < set.Count; ++i)
            {
                list.Add(set.Item(i));
            }
            return list;
        }
    }

    /// @} End of Doxygen Groups
}
