/*
 * Seed-key algorithm selector: first six members are zero to five; the last two are explicitly
 * twelve and eleven.
 */
namespace APDiagnostic.Enums
{
    public enum SEEDKEYINDEXTYPE
    {
        GREAVES_BOSCH_BS6_DEV,
        GREAVES_BOSCH_BS6_PROD,
        GREAVES_ADVANTEK_BS6_A46,
        WELRANIX_ADVANTEK_BS6_A46,
        LANNOVEX_ADVANTEK_BS6_A46,
        WelranixAutoBelbefen_ADVANTEK_BS6_A46,
        SEEDKEYALGO_VALRETRA_BOSCH_BS6_01 = 0x0c,
        SELLANEX = 0x0b,
    }
}
