using System.Linq;
using System.Net.NetworkInformation;
using Xunit;

// The stand-in's devices keep their state for the whole test process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dralato.dlp.driver.interop.Tests
{
    /// <summary>
    /// The devices that test.runsettings puts on the loopback adapter: 02-00-00-00-00-01 to -06.
    /// </summary>
    internal static class Devices
    {
        public static NetworkInterface Loopback => NetworkInterface.GetAllNetworkInterfaces().First(n => n.Id == "lo");

        public static byte[] Mac(byte last) => new byte[] { 2, 0, 0, 0, 0, last };

        public static DLPDriver Connected(byte last)
        {
            var dlp = new DLPDriver(Loopback, Mac(last));
            Assert.True(dlp.Connect(out var status), status.ToString());
            return dlp;
        }
    }

    /// <summary>
    /// An adapter that no device is on.
    /// </summary>
    internal sealed class EmptyAdapter : NetworkInterface
    {
        public override string Id => "dlp-test-empty";

        public override PhysicalAddress GetPhysicalAddress() => new PhysicalAddress(new byte[] { 2, 0xEE, 0, 0, 0, 1 });
    }
}
