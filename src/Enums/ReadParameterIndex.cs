using System;

namespace APDiagnostic.Enums
{
    /// <summary>
    /// Enum class for Read Parameter Index
    /// </summary>
    public enum ReadParameterIndex
    {
        /// <summary>
        /// The decoding used for read parameters.
        /// </summary>
        UDS,
        UDS_2S_COMPLIMENT,
    }
}
