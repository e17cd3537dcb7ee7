/*
 * Flashing profile selector; members take implicit values zero and one.
 */
namespace APDiagnostic.Enums
{
    public enum FLASHINDEXTYPE
    {
        GREAVES_BOSCH_BS6,
        GREAVES_ADVANTEK_BS6_A46,
    }
}
