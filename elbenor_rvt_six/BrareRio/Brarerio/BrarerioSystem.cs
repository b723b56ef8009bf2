namespace BrareRio.Brarerio
{
    /// <summary>
    /// The analysis system that belongs to a document's database; Database creates one when it opens.
    /// </summary>
    public class BrarerioSystem
    {
    }
}
