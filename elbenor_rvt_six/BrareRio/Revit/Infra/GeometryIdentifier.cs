using System;

namespace BrareRio.Revit.Infra
{
    /**
  * Data object used to save and restore the connection between base model and
  * edit context.
  */
    [Serializable]
    class GeometryIdentifier
    {
        /// <summary>
        /// Holds the element id in the base model that this edit-context entry was created from.
        /// </summary>
        public int SourceId;
        public int Id;
        /// <summary>
        /// Key under which this identifier is stored and looked up; renaming it makes previously
        /// stored identifiers unreachable.
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_SIX_GEOMETRY_ID";
    }
}
