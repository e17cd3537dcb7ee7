// Stand-in for an ECU maker's seed-key DLL, which can't be had here; no real algorithm.
namespace ECUSeedkey
{
    public class ECUCalculateSeedkey
    {
        public byte[] FBCalculateKeyFromSeed(string seedIndex, byte seedKeyLen, byte[] seed)
        {
            var key = new byte[seedKeyLen];
            for (int i = 0; i < key.Length; i++)
            {
                key[i] = (byte)((seed[i % seed.Length] ^ 0xA5) + i);
            }
            return key;
        }
    }
}
