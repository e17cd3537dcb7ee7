/*
 * Parameter-writing variant selector; members take implicit values zero to two.
 */
namespace APDiagnostic.Enums
{
    public enum WriteParameterIndex
    {
        UDS_DS1003_SK090A,
        UDS_DS1003_SK0102,
        UDS_DS1003_SK0B0C,
    }
}
