/*
 * Holds one offset record for the start of a linear element and one for its end; the constructor
 * creates both, so neither property starts out null.
 */
namespace BrareRio.Revit.Infra.Dialogs
{
    [System.Serializable()]
    public class LinearOffsetsData
    {
        public static readonly string Sof_Key = "LINEAR_OFFSET_DATA";
        /// <summary>
        /// The class constructor LinearOffsetsData
        /// </summary>
        public LinearOffsetsData()
        {
            Start = new OffsetOrientationData();
            End = new OffsetOrientationData();
        }

        public OffsetOrientationData Start { get; set; }

        public OffsetOrientationData End { get; set; }
    }
}
