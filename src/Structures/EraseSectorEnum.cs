using System;

namespace APDiagnostic.Structures
{
    /// <summary>
    /// Enum class for Erase Sector Enum
    /// </summary>
    public enum EraseSectorEnum
    {
        /// <summary>
        /// None is the default value, meaning no erase strategy has been chosen.
        /// </summary>
        None,
        ERASEALLATONCE,
        ERASEBYSECTOR
    }
}
