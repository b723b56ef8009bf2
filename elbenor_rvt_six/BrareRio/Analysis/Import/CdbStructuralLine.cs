namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// A structural line of the analysis model, made of the beam elements numbered FirstBeam to
    /// LastBeam and linked to the Revit element with the unique id Guid.
    /// </summary>
    public class CdbStructuralLine
    {
        public int Id { get; set; }

        public string Guid { get; set; }

        public int FirstBeam { get; set; }

        public int LastBeam { get; set; }
    }
}
