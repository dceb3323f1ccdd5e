using System;
using System.Linq;
using System.Net.NetworkInformation;
using dralato.dlp.driver.interop;

// Finds the DLP devices on every network adapter, connects the first, sends it one frame of rows and prints its state.
var devices = NetworkInterface.GetAllNetworkInterfaces().SelectMany(DLPDriver.FindDlpEx).ToList();
if (devices.Count == 0)
{
    Console.WriteLine("No DLP device was found on any network adapter.");
    return;
}
foreach (var other in devices.Skip(1))
    other.Dispose();

using var dlp = devices[0];
if (!dlp.Connect(out var status))
{
    Console.WriteLine($"The DLP {BitConverter.ToString(dlp.DLPMac)} did not connect: {status}");
    return;
}
Console.WriteLine($"DLP {BitConverter.ToString(dlp.DLPMac)}: {dlp.DmdType}, {dlp.FullWidth} x {dlp.FullHeight}");

dlp.SetDisplayRows(0, dlp.FullHeight, throwException: false);
Console.WriteLine($"Display rows: {dlp.GetDisplayRows()}");

// One frame of rows, one bit a mirror: every other row lit.
var rowBytes = (int)dlp.StrideBits / 8;
var frame = new byte[rowBytes * (int)dlp.FullHeight];
for (var row = 0; row < dlp.FullHeight; row += 2)
    Array.Fill(frame, (byte)0xFF, row * rowBytes, rowBytes);
var gle = DLPDriver.CompressGLE(frame);
Console.WriteLine($"Sent {dlp.SendData(gle)} bytes of GLE for {frame.Length} bytes of rows; {dlp.GetRemainedRows()} rows buffered.");

dlp.GetRamState(out var state);
Console.WriteLine(state);
