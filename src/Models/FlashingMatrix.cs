namespace APDiagnostic.Models
{
    /// <summary>
    /// Model Class for one sector of the Flashing Matrix; every value is hex text
    /// </summary>
    public sealed class FlashingMatrix
    {
        public string JsonStartAddress { get; set; }
        /// <summary>
        /// Inclusive, like the start address.
        /// </summary>
        public string JsonEndAddress { get; set; }
        public string JsonCheckSum { get; set; }
        /// <summary>
        /// The sector's bytes.
        /// </summary>
        public string JsonData { get; set; }
    }
}
