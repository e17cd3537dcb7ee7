namespace APDiagnostic.Models
{
    /// <summary>
    /// Model Class for Read DTC Response Model
    /// </summary>
    public sealed class ReadDtcResponseModel
    {
        public string status { get; set; }
        /// <summary>
        /// One row per DTC.
        /// </summary>
        public string[,] dtcs { get; set; }
        public ushort noofdtc { get; set; }
    }
}
