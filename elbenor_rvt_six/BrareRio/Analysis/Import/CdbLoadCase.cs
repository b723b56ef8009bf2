namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// A load case of the analysis database. Design cases are its superposition load cases.
    /// </summary>
    public class CdbLoadCase
    {
        public enum LoadCaseType
        {
            Load = 0,
            Superposition = 1
        }

        public int Number { get; set; }

        public LoadCaseType Type { get; set; }

        public string Title { get; set; }
    }
}
