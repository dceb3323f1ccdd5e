/*
 * Tests discovery of the six devices on the loopback adapter, found in MAC order. FindDlp gives
 * the first device or null, FindDlpEx gives every device on one adapter or an empty list, and
 * FindAllDevices searches every adapter. Each driver found carries its adapter's MAC and is
 * disposed afterwards.
 */
using System.Linq;
using Xunit;
using static dralato.dlp.driver.interop.Tests.Devices;

namespace dralato.dlp.driver.interop.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// The MACs ending 1 to 6, in the order discovery must return them.
        /// </summary>
        private static readonly byte[][] Configured = Enumerable.Range(1, 6).Select(i => Mac((byte)i)).ToArray();

        [Fact]
        public void FindDlp_gives_the_first_device_on_the_adapter_or_null()
        {
            using var dlp = DLPDriver.FindDlp(Loopback);
            Assert.Equal(Mac(1), dlp.DLPMac);
            Assert.Equal(Loopback.GetPhysicalAddress().GetAddressBytes(), dlp.NetworkMac);
            // An adapter with no devices on it yields null rather than an exception.
            Assert.Null(DLPDriver.FindDlp(new EmptyAdapter()));
        }

        [Fact]
        public void FindDlpEx_gives_every_device_on_the_adapter_or_an_empty_list()
        {
            var found = DLPDriver.FindDlpEx(Loopback);
            Assert.Equal(Configured, found.Select(d => d.DLPMac));
            Assert.All(found, d => Assert.Equal(Loopback.GetPhysicalAddress().GetAddressBytes(), d.NetworkMac));
            found.ForEach(d => d.Dispose());
            // The list form returns an empty list rather than null.
            Assert.Empty(DLPDriver.FindDlpEx(new EmptyAdapter()));
        }

        [Fact]
        public void FindAllDevices_gives_each_device_with_its_adapter_mac()
        {
            var found = DLPDriver.FindAllDevices();
            Assert.Equal(Configured, found.Select(d => d.DLPMac));
            Assert.All(found, d => Assert.Equal(Loopback.GetPhysicalAddress().GetAddressBytes(), d.NetworkMac));
            found.ForEach(d => d.Dispose());
        }
    }
}
