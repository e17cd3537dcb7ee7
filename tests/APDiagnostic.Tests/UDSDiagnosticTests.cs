using APDiagnostic;
using APDiagnostic.Helper;
using APDiagnostic.Models;
using APDongleCommWin;
using ECUSeedkey;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace APDiagnostic.Tests
{
    // One class, so that the tests run one at a time: the progress counters are static.
    public class UDSDiagnosticTests
    {
        /// <summary>
        /// Sector lengths are 0x10 and 0x08 bytes, 24 in all, which is the total the progress
        /// checks divide by.
        /// </summary>
        static readonly FlashingMatrix[] Sectors =
        {
            new FlashingMatrix { JsonStartAddress = "8000", JsonEndAddress = "800F", JsonCheckSum = "1234", JsonData = "000102030405060708090A0B0C0D0E0F" },
            new FlashingMatrix { JsonStartAddress = "9000", JsonEndAddress = "9007", JsonCheckSum = "ABCD", JsonData = "F0F1F2F3F4F5F6F7" },
        };
        static readonly string SeedKeyDll = Path.Combine(AppContext.BaseDirectory, "ECUSeedkey.dll");

        readonly DongleCommWin dongle = new DongleCommWin();
        readonly UDSDiagnostic uds;

        public UDSDiagnosticTests()
        {
            uds = new UDSDiagnostic(dongle);
        }

        Task<string> Flash(params string[] lines)
        {
            // Script lines are joined with CRLF, and the sector count passed is always the matrix
            // length, 2.
            return uds.FlashInterpreter(Sectors.Length, Sectors, string.Join("\r\n", lines), SeedKeyDll);
        }

        [Fact]
        public async Task FlashRunsEveryCommandOverEverySector()
        {
            // With block size A (10), the 16-byte first sector goes out as 10 bytes under counter
            // 01 and 6 under 02, and the 8-byte second sector as one block. The loop's last byte
            // is expected as 05, then 06.
            var result = await Flash("// unlock", "", "send:2701", "sleep:1", "function:CalculateKeyFromSeed[0,4]", "send:2702+<key,4>",
                "repeatstart:1,0,5,noofsectors",
                "send:3101FF00+<json_strt_addr[i],4>+<json_sector_len[i],2>",
                "sendbulkdata:0,1,36+bsc+json_sectordata,[json_sectordata,A]",
                "send:3101FF01+<json_end_addr[i],4>+<json_checksum[i],2>+<i,1>",
                "repeatend:1");

            // The expected key is recomputed from the seed the stub dongle sent back for 2701.
            var key = await uds.LoadSeedKeyDll(SeedKeyDll, "0", dongle.Seed, 4);
            Assert.Equal("NOERROR", result);
            Assert.Equal(new[]
            {
                "2701", "2702" + Convert.ToHexString(key),
                "3101FF00000080000010", "360100010203040506070809", "36020A0B0C0D0E0F", "3101FF010000800F123405",
                "3101FF00000090000008", "3601F0F1F2F3F4F5F6F7", "3101FF0100009007ABCD06",
            }, dongle.SentFrames);
            Assert.Equal(1f, await uds.GetRuntimeFlashPercent());
            Assert.Equal(new[] { 100f, 100f }, await uds.GetSectorPercent());
        }

        [Fact]
        public async Task RefusedRequestEndsFlashWhereItStands()
        {
            // Block size 10 hex is 16 bytes, so the first sector goes in one frame. The stub
            // refuses "99" with ECUERROR_11, nothing after it is sent, and progress stays at 16 of
            // 24 bytes.
            var result = await Flash("repeatstart:1,0,0,noofsectors", "sendbulkdata:0,1,36+bsc+json_sectordata,[json_sectordata,10]", "send:99", "repeatend:1", "send:1101");

            Assert.Equal("ECUERROR_11", result);
            Assert.Equal(new[] { "3601000102030405060708090A0B0C0D0E0F", "99" }, dongle.SentFrames);
            Assert.Equal(16f / 24, await uds.GetRuntimeFlashPercent());
            Assert.Equal(new[] { 100f, 0f }, await uds.GetSectorPercent());
        }

        [Fact]
        public async Task LineWithoutColonGivesException()
        {
            // A line without a colon makes the whole flash return "exception".
            Assert.Equal("exception", await Flash("send1001"));
        }

        [Fact]
        public async Task StopEndsFlashDuringSleep()
        {
            // Not awaited, so StopFlash lands during the 300 sleep and the final 1101 is never
            // sent.
            var flash = Flash("send:1001", "sleep:300", "send:1101");
            uds.StopFlash();

            Assert.Equal("Flashing Stopped", await flash);
            Assert.Equal(new[] { "1001" }, dongle.SentFrames);
        }

        [Fact]
        public async Task SendBulkDataAfterLoopTakesLastNamedSector()
        {
            // A flash refused inside a loop first, so that its open loop must not carry over.
            Assert.Equal("ECUERROR_11", await Flash("repeatstart:1,0,0,noofsectors", "send:99"));
            // Clears the first run's frames so the assert below sees only the second flash.
            dongle.SentFrames.Clear();

            // After the loop, sendbulkdata is expected to send the sector last named by a
            // placeholder, json_strt_addr1, so the bytes F0 to F7 go out.
            var result = await Flash("repeatstart:1,0,0,noofsectors", "send:3101FF00+<json_strt_addr[i],4>+<json_sector_len[i],4>", "repeatend:1",
                "send:340044+<json_strt_addr1,4>+<json_sector_len1,4>", "sendbulkdata:0,1,36+bsc+json_sectordata,[json_sectordata,8]", "send:37");

            Assert.Equal("NOERROR", result);
            Assert.Equal(new[]
            {
                "3101FF000000800000000010", "3101FF000000900000000008",
                "3400440000900000000008", "3601F0F1F2F3F4F5F6F7", "37",
            }, dongle.SentFrames);
        }

        [Fact]
        public async Task SendAppendsLiteralAfterPlaceholder()
        {
            // The literal 00 after the placeholder is appended as it stands.
            Assert.Equal("NOERROR", await Flash("send:3101FF01+<json_strt_addr0,4>+00"));
            Assert.Equal(new[] { "3101FF010000800000" }, dongle.SentFrames);
        }

        [Fact]
        public async Task SeedKeyDllGivesKeyOrEmpty()
        {
            var seed = new byte[] { 0x12, 0x34, 0x56, 0x78 };

            Assert.Equal(new ECUCalculateSeedkey().FBCalculateKeyFromSeed("1", 4, seed), await uds.LoadSeedKeyDll(SeedKeyDll, "1", seed, 4));
            // A DLL path that doesn't exist gives an empty key, not an exception.
            Assert.Empty(await uds.LoadSeedKeyDll(Path.Combine(AppContext.BaseDirectory, "missing.dll"), "1", seed, 4));
        }

        [Fact]
        public void StreamsReadFromPositionAndBeyondBuffer()
        {
            var stream = new MemoryStream(new byte[] { 1, 2, 3, 4 }) { Position = 1 };
            var large = Enumerable.Range(0, 40000).Select(i => (byte)i).ToArray();

            // Reading starts at the stream's current position, 1, so the first byte is left out.
            Assert.Equal(new byte[] { 2, 3, 4 }, uds.streamToByteArray(stream));
            Assert.Equal(large, uds.ReadFully(new MemoryStream(large)));
        }

        [Fact]
        public void HexToASCIIGivesCharacters()
        {
            // 48, 69 and 21 are the ASCII codes of H, i and !.
            Assert.Equal("Hi!", BytesConverter.HexToASCII("486921"));
        }
    }
}
