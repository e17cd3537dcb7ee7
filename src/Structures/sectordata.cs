namespace APDiagnostic.Structures
{
    /// <summary>
    /// Struct class for sector info
    /// </summary>
    struct sectordata
    {
        /// <summary>
        /// The sector's start address, its length in bytes, the bytes themselves and their
        /// checksum.
        /// </summary>
        public uint startaddress;
        public uint noofbytes;
        public byte[] bytearray;
        public ushort sectorchecksum;
    }
}
