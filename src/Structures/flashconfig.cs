using APDiagnostic.Enums;

namespace APDiagnostic.Structures
{
    public struct flashconfig
    {
        public FLASHINDEXTYPE flash_index; //protocol {UDS}

        /// <summary>
        /// The diagnostic session mode byte.
        /// </summary>
        public byte diag_mode; //Diagnostic mode {0x03, 0x83, 0x04, 0x05}

        public byte sendseedbyte; //Sending seed byte {0x01(one byte) or 0x05 (Three byte)}

        public byte seedkeynumbytes; //Seed key number bytes(Request seed length)

        public SEEDKEYINDEXTYPE seedkeyindex; //Seed key index for selecting a required algorithm

        /// <summary>
        /// The address width in bytes, 3 or 4, set by the controller's bus width.
        /// </summary>
        public byte addrdataformat; //{3: for 16-bit micro}, {4: for 32-bit micro}

        /// <summary>
        /// The payload length of each transfer frame.
        /// </summary>
        public ushort sectorframetransferlen;

        public byte septime; // P2 Timing

        public EraseSectorEnum erasesector; // strategy to erase memory sectors

        public ChecksumSectorEnum checksumsector; //strategy to calculate checksum
    }
}
