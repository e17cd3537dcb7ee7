using System;

namespace APDiagnostic.Enums
{
    /// <summary>
    /// Enum for Read DTC Index
    /// </summary>
    public enum ReadDTCIndex
    {
        /// <summary>
        /// The DTC encoding used when decoding a read-DTC response.
        /// </summary>
        UDS_3BYTE_DTC,
        UDS_2BYTE12_DTC,
        UDS_2BYTE13_DTC,
        KWP_2BYTE_DTC,
        GENERIC_OBD,
        UDS_4BYTES,
        UDS_3BYTES,
        UDS_2BYTE_DTC,
    }
}
