/*
 * Flashes sector images to an ECU by running a text script one line at a time, each line being a
 * command (send, sleep, function, repeatstart, repeatend or sendbulkdata), a colon and its
 * arguments. Frames are built from literal hex and from placeholders filled with the per-sector
 * addresses, lengths, checksums and data of the FlashingMatrix array, then exchanged through
 * DongleCommWin.CAN_TxRx. A seed taken from the last response is turned into a key by a method
 * loaded by reflection from an external assembly. Progress lives in static counters read by the
 * percent methods, and StopFlash sets a flag that the script loop polls.
 */
using APDiagnostic.Enums;
using APDiagnostic.Helper;
using APDiagnostic.Models;
using APDongleCommWin;
using APDongleCommWin.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace APDiagnostic
{
    public sealed class UDSDiagnostic
    {
        /// <summary>
        /// Static, so shared by every instance; FlashInterpreter resets both counters at the start
        /// of a run and adds each acknowledged bulk block to the first.
        /// </summary>
        public static uint realtimebytesflashed;
        public static uint totalbytestobeflashed;
        float runtimeflashpercent;
        /// <summary>
        /// These per-sector arrays are allocated by FlashInterpreter with one slot per sector, so
        /// they stay null until a run has started.
        /// </summary>
        public static uint[] sectorBytesFlashed;
        public static uint[] sectorBytesToBeFlashed;
        public static int sectorNo;
        public static float[] sectorFlashPercent;

        /// <summary>
        /// Set by StopFlash and cleared when a run starts; polled before each script line and
        /// before and after each bulk block.
        /// </summary>
        public bool abort = false;

        ReadDTCIndex DTCIndex;

        DongleCommWin dongleCommWin;
        /// <summary>
        /// Stack of active repeat loops; Last() is always the innermost loop, whose counter i feeds
        /// the "[i]" and "i" placeholders.
        /// </summary>
        List<LoopModel> loopModelList = new List<LoopModel>();

        /// <summary>
        /// Constructor initializes the dongle communication object
        /// </summary>
        public UDSDiagnostic(DongleCommWin dongleCommWin)
        {
            this.dongleCommWin = dongleCommWin;
        }
        /// <summary>
        /// Function which converts a byte array to string
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        private string ByteArrayToString(byte[] ba)
        {
            // BitConverter yields "0A-1B"; dropping the dashes gives "0A1B", the hex string form
            // passed to CAN_TxRx.
            return BitConverter.ToString(ba).Replace("-", "");
        }
        /// <summary>
        /// Function which converts the passed HexadecimalString to Bytes
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static byte[] HexToBytes(string input)
        {
            var bytes = new byte[input.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(input.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
        /// <summary>
        /// Function which converts a hex string to byte array
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        private byte[] HexStringToByteArray(string hex)
        {
            // Spaces are removed and an odd-length string is left-padded with "0", so "ABC"
            // becomes "0ABC" and decodes to 0x0A, 0xBC; any non-hex character makes Convert.ToByte
            // throw.
            hex = hex.Replace(" ", ""); int numChars = hex.Length;
            if (numChars % 2 != 0)
            {
                hex = "0" + hex;
                numChars = numChars + 1;
            }
            byte[] bytes = new byte[numChars / 2];
            for (int i = 0; i < numChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }
        /// <summary>
        /// Function which computes the average percentage flash value
        /// </summary>
        /// <returns></returns>

        public async Task<float> GetRuntimeFlashPercent()
        {
            // Returns a fraction, not a percentage: 512 of 2048 bytes gives 0.25. With a total of
            // zero the float division yields NaN rather than throwing.
            runtimeflashpercent = (float)realtimebytesflashed / totalbytestobeflashed;
            return runtimeflashpercent;
        }
        /// <summary>
        /// Function which computes the sector wise percentage
        /// </summary>
        /// <returns></returns>
        public async Task<float[]> GetSectorPercent()
        {
            for (int sectorNo = 0; sectorNo < sectorFlashPercent.Length; sectorNo++)
            {
                // Gives 0 to 100 per sector, e.g. 256 flashed of 1024 gives 25.
                sectorFlashPercent[sectorNo] = ((float)sectorBytesFlashed[sectorNo] / sectorBytesToBeFlashed[sectorNo]) * 100;
            }

            return sectorFlashPercent;
        }
        /// <summary>
        /// Function to interpret the FBL and flash the hex
        /// </summary>
        /// <param name="noofsectors"></param>
        /// <param name="sectordata"></param>
        /// <param name="interpreterFile"></param>
        /// <param name="SeedKeyDllPath"></param>
        /// <returns></returns>
        public async Task<string> FlashInterpreter(int noofsectors, FlashingMatrix[] sectordata, string interpreterFile, string SeedKeyDllPath)

        {
            // Clears everything left by a previous or aborted run so progress and loop frames
            // start fresh.
            abort = false;
            runtimeflashpercent = 0;
            realtimebytesflashed = 0;
            totalbytestobeflashed = 0;
            loopModelList.Clear();
            ResponseArrayStatus response = new ResponseArrayStatus();
            try
            {
                // Lines are split on '\n' only; a trailing '\r' is stripped from each line below.
                string[] scriptLines = interpreterFile.Split('\n');
                sectorBytesToBeFlashed = new uint[noofsectors];
                sectorBytesFlashed = new uint[noofsectors];
                sectorFlashPercent = new float[noofsectors];
                for (int sector = 0; sector < noofsectors; sector++)
                {
                    // Addresses are hex strings and the range is inclusive: start "8000", end
                    // "8FFF" gives 0x1000 = 4096 bytes. sectordata needs at least noofsectors
                    // entries.
                    var noofbytes = Convert.ToUInt32(sectordata[sector].JsonEndAddress, 16) - Convert.ToUInt32(sectordata[sector].JsonStartAddress, 16) + 1;
                    sectorBytesToBeFlashed[sector] = noofbytes;
                    totalbytestobeflashed = totalbytestobeflashed + noofbytes;
                    realtimebytesflashed = 0;
                }

                // Holds the key from the most recent function command; "key" placeholders copy it
                // into frames.
                byte[] calculatekeyResp = new byte[0];
                // Sector index from the last placeholder with an explicit number; sendbulkdata
                // uses it when no loop is active.
                int location_index = 0;
                bool loop = false;
                // Third field of the latest repeatstart, added to the counter for the plain "i"
                // placeholder.
                int loop_offset = 0;
                for (int index = 0; index < scriptLines.Length; index++)
                {
                    if (abort)
                    {
                        return "Flashing Stopped";
                    }
                    var inst = scriptLines[index].Replace("\r", string.Empty).Trim();
                    if (inst.StartsWith("//") || inst == "")
                        continue;

                    // A line with no colon makes the [1] index throw, which the outer catch turns
                    // into "exception"; text after a second colon is dropped.
                    var cmd = inst.Split(':')[0];
                    var cmdval = inst.Split(':')[1];
                    if (cmd == "send")
                    {
                        // Each '+'-separated part is either literal hex or a placeholder written
                        // "<name,len>", where len is a decimal byte count.
                        var parts = cmdval.Split('+');

                        // make bytearra to accommodate size
                        byte[] sendDataBytes = new byte[0];

                        foreach (var part in parts)
                        {
                            if (!part.Contains('<'))
                            {
                                byte[] data = HexStringToByteArray(part);
                                var oldSize = sendDataBytes.Length;
                                Array.Resize(ref sendDataBytes, oldSize + data.Length);
                                Array.Copy(data, 0, sendDataBytes, oldSize, data.Length);
                            }
                            else
                            {
                                // For "<json_strt_addr0,4>" head is "json_strt_addr0,4", so
                                // cmdtype is "json_strt_addr0" and varlen is 4.
                                var headend = part.IndexOf('>');
                                var head = part.Substring(1, headend - 1);
                                var cmdtype = head.Split(',')[0];
                                var varlen = Convert.ToInt32(head.Split(',')[1]);

                                byte[] location_bytes = new byte[0];
                                if (cmdtype.Contains("key"))
                                {
                                    location_bytes = calculatekeyResp;
                                }
                                else if (cmdtype.Contains("json_strt_addr"))
                                {
                                    int location;
                                    // "[i]" takes the innermost loop counter; otherwise the first
                                    // digit run in the name is the sector, e.g. "json_end_addr2"
                                    // gives 2, and a name without digits gives 0 because TryParse
                                    // fails.
                                    if (cmdtype.Contains("[i]"))
                                    {
                                        location = loopModelList.Last().i;
                                    }
                                    else
                                    {
                                        int.TryParse(Regex.Match(cmdtype, @"\d+").Value, out location);
                                        location_index = location;
                                    }
                                    // The hex address is left-padded to varlen bytes: "8000" with
                                    // varlen 4 becomes "00008000", sent as 00 00 80 00.
                                    location_bytes = HexStringToByteArray(sectordata[location].JsonStartAddress.PadLeft(varlen * 2, '0'));
                                }
                                else if (cmdtype.Contains("json_end_addr"))
                                {
                                    int location;
                                    if (cmdtype.Contains("[i]"))
                                    {
                                        location = loopModelList.Last().i;
                                    }
                                    else
                                    {
                                        int.TryParse(Regex.Match(cmdtype, @"\d+").Value, out location);
                                        location_index = location;
                                    }
                                    location_bytes = HexStringToByteArray(sectordata[location].JsonEndAddress.PadLeft(varlen * 2, '0'));
                                }
                                else if (cmdtype.Contains("json_checksum"))
                                {
                                    int location;
                                    if (cmdtype.Contains("[i]"))
                                    {
                                        location = loopModelList.Last().i;
                                    }
                                    else
                                    {
                                        int.TryParse(Regex.Match(cmdtype, @"\d+").Value, out location);
                                        location_index = location;
                                    }
                                    location_bytes = HexStringToByteArray(sectordata[location].JsonCheckSum.PadLeft(varlen * 2, '0'));
                                }
                                else if (cmdtype.Contains("json_sector_len"))
                                {
                                    int location;
                                    if (cmdtype.Contains("[i]"))
                                    {
                                        location = loopModelList.Last().i;
                                    }
                                    else
                                    {
                                        int.TryParse(Regex.Match(cmdtype, @"\d+").Value, out location);
                                        location_index = location;
                                    }
                                    // Same inclusive length as the setup loop; 4096 with varlen 3
                                    // becomes "001000", sent as 00 10 00.
                                    var noofbytes = Convert.ToUInt32(sectordata[location].JsonEndAddress, 16) - Convert.ToUInt32(sectordata[location].JsonStartAddress, 16) + 1;
                                    // padding noofbytes to the variable's byte length
                                    var strnoofbytes = noofbytes.ToString("X").PadLeft(varlen * 2, '0');
                                    location_bytes = HexStringToByteArray(strnoofbytes);
                                }
                                else if (cmdtype.Contains("i"))
                                {
                                    location_bytes = new byte[1];
                                    location_bytes[0] = (byte)(loopModelList.Last().i + loop_offset);
                                }
                                // Fits the value to exactly varlen bytes by truncating or by
                                // appending zeros at the end, so a one-byte value with varlen 2
                                // becomes {0x03, 0x00}; an unrecognised name yields varlen zero
                                // bytes.
                                Array.Resize(ref location_bytes, varlen);

                                var oldSize = sendDataBytes.Length;
                                Array.Resize(ref sendDataBytes, (sendDataBytes.Length + varlen));
                                Array.Copy(location_bytes, 0, sendDataBytes, oldSize, varlen);
                            }
                        }
                        response = await dongleCommWin.CAN_TxRx(sendDataBytes.Length, ByteArrayToString(sendDataBytes));
                        // Any status other than "NOERROR" ends the run and returns that status; a
                        // null response ends in the outer catch and "exception".
                        if (response?.ECUResponseStatus != "NOERROR")
                        {
                            return response.ECUResponseStatus;
                        }
                    }
                    else if (cmd == "sleep")
                    {
                        // The argument is a delay in milliseconds.
                        await Task.Delay(Convert.ToInt32(cmdval));
                    }
                    else if (cmd == "function")
                    {
                        // Only CalculateKeyFromSeed is acted on; other function names are passed
                        // over.
                        if (!cmdval.Contains("CalculateKeyFromSeed")) { continue; }
                        // Reads the bracket of e.g. "CalculateKeyFromSeed[3,4]": seedindex "3",
                        // seed length 4.
                        var seedvar = cmdval.Substring(cmdval.IndexOf('[') + 1, cmdval.IndexOf(']') - (cmdval.IndexOf('[') + 1));
                        var seedindex = seedvar.Split(',')[0].Trim();
                        var seedbytelen = seedvar.Split(',')[1];
                        var seedbytes = new byte[int.Parse(seedbytelen)];
                        Array.Resize(ref calculatekeyResp, seedbytes.Length);
                        // The seed is the previous send's response minus its first two bytes, so a
                        // function line must follow a send; a response longer than length plus two
                        // makes the copy throw and the run return "exception".
                        Array.Copy(response.ActualDataBytes, 2, seedbytes, 0, response.ActualDataBytes.Length - 2);
                        // An empty key means the assembly, type or method could not be loaded or
                        // invoked.
                        calculatekeyResp = await LoadSeedKeyDll(SeedKeyDllPath, seedindex, seedbytes, byte.Parse(seedbytelen));
                        if (calculatekeyResp.Length == 0)
                        {
                            return "exception";
                        }
                    }
                    else if (cmd == "repeatstart")
                    {
                        // Arguments are split on commas: field 0 is the loop id, field 2 the
                        // offset and field 3 the count ("noofsectors" or an integer); field 1 is
                        // not read.
                        loop = true;
                        var loop_vals = cmdval.Split(',');
                        var max_limit = loop_vals[3] == "noofsectors" ? noofsectors : int.Parse(loop_vals[3]);
                        int.TryParse(loop_vals[2], out loop_offset);
                        // loopLocation is this line, so jumping back to it lets the for loop's
                        // increment resume at the first body line without pushing a new frame.
                        loopModelList.Add(new LoopModel { i = 0, loopId = int.Parse(loop_vals[0]), maxIndex = max_limit, loopLocation = index });
                        continue;
                    }
                    else if (cmd == "repeatend")
                    {
                        // With a count of 3 the body runs for i = 0, 1 and 2; on reaching the
                        // count the frame is popped, and loop stays true while outer loops remain.
                        loopModelList.Last().i++;
                        if (loopModelList.Last().i == loopModelList.Last().maxIndex)
                        {
                            loopModelList.Remove(loopModelList.Last());
                            loop = loopModelList.Count > 0;
                            continue;
                        }
                        else
                        {
                            index = loopModelList.Last().loopLocation;
                        }
                        continue;
                    }
                    else if (cmd == "sendbulkdata")
                    {
                        // Comma fields: 1 is the starting block counter in decimal and 2 the
                        // header; the bracketed "[name,len]" gives the block size in hex, e.g.
                        // "100" means 256 bytes.
                        var bulk_vals = cmdval.Split(',');
                        var header = bulk_vals[2];
                        var variable = cmdval.Substring(cmdval.IndexOf('[') + 1, cmdval.IndexOf(']') - (cmdval.IndexOf('[') + 1));
                        var varlen = Convert.ToInt32(variable.Split(',')[1].Trim(), 16);
                        var blck = Convert.ToInt32(bulk_vals[1]);
                        // Inside a loop the sector is the innermost counter; otherwise it is the
                        // last explicitly numbered sector.
                        var snum = loop ? loopModelList.Last().i : location_index;
                        // The whole sector image is decoded once and sliced per block below.
                        byte[] sectorBytes = HexStringToByteArray(sectordata[snum].JsonData);

                        var size = Convert.ToUInt32(sectordata[snum].JsonEndAddress, 16) - Convert.ToUInt32(sectordata[snum].JsonStartAddress, 16) + 1;
                        var offset = 0;
                        ResponseArrayStatus bulkResponse = null;
                        while (offset < size)
                        {
                            try
                            {
                                if (abort)
                                {
                                    return "Flashing Stopped";
                                }

                                // The last block may be short: 1000 bytes in 256-byte blocks gives
                                // 256, 256, 256 and 232.
                                var range = Math.Min(size - offset, varlen);

                                var parts = header.Split('+');
                                byte[] send = new byte[0];
                                foreach (var part in parts)
                                {
                                    // Header parts are literal hex, "bsc" for the low byte of the
                                    // block counter (so 0x100 is sent as 0x00), or
                                    // "json_sectordata" for the next slice of sector bytes.
                                    if (
                                        part.Trim().All(Uri.IsHexDigit)
                                        )
                                    {
                                        var oldSize = send.Length;
                                        Array.Resize(ref send, (send.Length + (part.Length / 2)));
                                        Array.Copy(HexStringToByteArray(part), 0, send, oldSize, part.Length / 2);
                                    }
                                    else if (part.Contains("bsc"))
                                    {
                                        var oldSize = send.Length;
                                        Array.Resize(ref send, (send.Length + 1));
                                        send[oldSize] = (byte)(blck & 0xff);
                                    }
                                    else if (part.Contains("json_sectordata"))
                                    {
                                        var oldSize = send.Length;
                                        var t = Convert.ToInt32(range);
                                        Array.Resize(ref send, (send.Length + t));
                                        // If JsonData decodes to fewer bytes than the address
                                        // range implies, this copy throws and the run returns
                                        // "exception".
                                        Array.Copy(sectorBytes, offset, send, oldSize, t);
                                    }
                                }

                                // Offset moves on before sending, so a block that fails is not
                                // retried; the run simply ends.
                                offset = offset + Convert.ToInt32(range);

                                bulkResponse = await dongleCommWin.CAN_TxRx(send.Length, ByteArrayToString(send));
                                blck = blck + 1;
                                if (bulkResponse?.ECUResponseStatus != "NOERROR")
                                {
                                    return bulkResponse.ECUResponseStatus;
                                }
                                if (abort)
                                {
                                    return "Flashing Stopped";
                                }
                                // Progress counts a block only once the ECU has acknowledged it
                                // and no abort is pending.
                                realtimebytesflashed = realtimebytesflashed + (uint)range;
                                sectorBytesFlashed[snum] += (uint)range;
                            }
                            catch (System.Exception)
                            {
                                return "exception";
                            }
                        }

                        sectorBytes = null;
                        header = null;
                    }
                }
                scriptLines = null;
                calculatekeyResp = null;
            }

            catch (System.Exception)
            {
                return "exception";

            }

            // Status of the last send, which is "NOERROR" when every step succeeded.
            return response?.ECUResponseStatus;
        }
        /// <summary>
        /// Function which stops the flash
        /// </summary>
        public void StopFlash()
        {
            // Only raises the flag; a CAN_TxRx already in progress completes and the run stops at
            // the next check.
            abort = true;
        }
        /// <summary>
        /// Function which calls the external DLL based on the path passed
        /// </summary>
        /// <param name="path"></param>
        /// <param name="seedIndex"></param>
        /// <param name="seedarray"></param>
        /// <param name="seedKeyLen"></param>
        /// <returns></returns>
        public async Task<byte[]> LoadSeedKeyDll(string path, string seedIndex, byte[] seedarray, byte seedKeyLen)
        {
            // Stays empty if any step fails, since exceptions below are swallowed.
            byte[] calculatedkeyResp = new byte[0];
            try
            {
                // Looks up type ECUSeedkey.ECUCalculateSeedkey, creates it with its parameterless
                // constructor and invokes FBCalculateKeyFromSeed with index, length and seed in
                // that order.
                var assembly = Assembly.LoadFrom(path);
                var type = assembly.GetType(string.Format("{0}.{1}", "ECUSeedkey", "ECUCalculateSeedkey"));
                if (type != null)
                {
                    object ecuCalculateSeedkeyObj = Activator.CreateInstance(type);
                    var miCalculateKeyFromSeed = type.GetMethod("FBCalculateKeyFromSeed");
                    if (miCalculateKeyFromSeed != null)
                    {
                        calculatedkeyResp = (byte[])miCalculateKeyFromSeed.Invoke(ecuCalculateSeedkeyObj, new object[] { seedIndex, seedKeyLen, seedarray });
                    }
                }
            }
            catch (Exception)
            {

            }

            return calculatedkeyResp;
        }

        /// <summary>
        /// Function which converts a stream to byte array
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public byte[] streamToByteArray(Stream input)
        {
            // Copies from the stream's current position to its end.
            MemoryStream ms = new MemoryStream();
            input.CopyTo(ms);
            return ms.ToArray();
        }
        /// <summary>
        /// Function which reads the stream fully
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public byte[] ReadFully(Stream input)
        {
            // Reads 16 KiB chunks until Read returns 0, the end of the stream.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }


    }
}
