// Flashes the sectors of a matrix JSON with a flash script through the stand-in dongle.
// Usage: dotnet run --project examples/FlashExample -- <script file> <matrix json>
using APDiagnostic;
using APDiagnostic.Models;
using APDongleCommWin;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

var data = JsonSerializer.Deserialize<FlashingMatrixData>(File.ReadAllText(args[1]));
var dongle = new DongleCommWin();
var uds = new UDSDiagnostic(dongle);
var result = await uds.FlashInterpreter(data.NoOfSectors, data.SectorData.ToArray(), File.ReadAllText(args[0]), Path.Combine(AppContext.BaseDirectory, "ECUSeedkey.dll"));

Console.WriteLine("Result: " + result);
foreach (var frame in dongle.SentFrames)
{
    Console.WriteLine("Sent: " + frame);
}
Console.WriteLine("Overall progress: " + await uds.GetRuntimeFlashPercent());
Console.WriteLine("Sector progress: " + string.Join(", ", await uds.GetSectorPercent()));
