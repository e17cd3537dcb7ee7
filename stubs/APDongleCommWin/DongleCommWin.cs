// Stand-in for the dongle maker's library and the ECU behind it, which can't be had here.
// It keeps every frame it is sent and answers as an ECU does, computed from the request.
using APDongleCommWin.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace APDongleCommWin
{
    public class DongleCommWin
    {
        static readonly byte[] UdsServices = { 0x10, 0x11, 0x14, 0x19, 0x22, 0x23, 0x24, 0x27, 0x28, 0x29, 0x2A, 0x2C, 0x2E, 0x2F, 0x31, 0x34, 0x35, 0x36, 0x37, 0x38, 0x3D, 0x3E, 0x83, 0x84, 0x85, 0x86, 0x87 };
        readonly Random random = new Random();

        /// <summary>
        /// Every frame sent, as hex text, in order.
        /// </summary>
        public List<string> SentFrames { get; } = new List<string>();

        /// <summary>
        /// The seed of the last seed request.
        /// </summary>
        public byte[] Seed { get; private set; }

        public Task<ResponseArrayStatus> CAN_TxRx(int length, string data)
        {
            SentFrames.Add(data);
            var request = Enumerable.Range(0, data.Length / 2).Select(i => Convert.ToByte(data.Substring(2 * i, 2), 16)).ToArray();
            var sid = request[0];
            if (!UdsServices.Contains(sid))
            {
                return Task.FromResult(new ResponseArrayStatus { ECUResponseStatus = "ECUERROR_11", ActualDataBytes = new byte[] { 0x7F, sid, 0x11 } });
            }
            var reply = new List<byte> { (byte)(sid + 0x40) };
            reply.AddRange(request.Skip(1).Take(1));
            if (sid == 0x27 && request.Length > 1 && request[1] % 2 == 1)
            {
                Seed = new byte[4];
                random.NextBytes(Seed);
                reply.AddRange(Seed);
            }
            return Task.FromResult(new ResponseArrayStatus { ECUResponseStatus = "NOERROR", ActualDataBytes = reply.ToArray() });
        }
    }
}
