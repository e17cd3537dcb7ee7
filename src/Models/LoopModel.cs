namespace APDiagnostic.Models
{
    /// <summary>
    /// Model Class for one active repeat loop of the flash script
    /// </summary>
    public sealed class LoopModel
    {
        /// <summary>
        /// The loop counter, from 0 up to maxIndex.
        /// </summary>
        public int i { get; set; }
        public int loopId { get; set; }
        public int maxIndex { get; set; }
        /// <summary>
        /// The script line of the repeatstart.
        /// </summary>
        public int loopLocation { get; set; }
    }
}
