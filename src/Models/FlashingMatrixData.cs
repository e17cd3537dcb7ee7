using System.Collections.Generic;

namespace APDiagnostic.Models
{
    /// <summary>
    /// Model Class for Flashing Matrix Data consisting of the List and the Number of Sectors
    /// </summary>
    public sealed class FlashingMatrixData
    {
        /// <summary>
        /// Expected to match SectorData.Count.
        /// </summary>
        public int NoOfSectors { get; set; }
        public List<FlashingMatrix> SectorData { get; set; }
    }
}
