using System;

namespace APDiagnostic.Structures
{
    /// <summary>
    /// Enum class for Checksum Sector Enum
    /// </summary>
    public enum ChecksumSectorEnum
    {
        /// <summary>
        /// None is the default value, which is different from NOCHECKSUM.
        /// </summary>
        None,
        COMPAREBYSECTOR,
        COMPUTEBYSECTOR,
        NOCHECKSUM
    }
}
