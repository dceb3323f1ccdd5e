/*
 * Tests factory writes on device 3. SetVersion and SetCustomerId change the identity, geometry and
 * serial number that the next Connect reads. SetMacAddress keeps its value modulo 255 as the last
 * MAC byte, which moves the device in discovery. Each test restores device 3 in finally, because
 * device state persists between tests.
 */
using System;
using System.Linq;
using Xunit;
using static dralato.dlp.driver.interop.Tests.Devices;

namespace dralato.dlp.driver.interop.Tests
{
    public class FactoryTests
    {
        [Fact]
        public void SetVersion_and_SetCustomerId_change_what_the_next_connect_reads()
        {
            using var dlp = Connected(3);
            try
            {
                Assert.True(dlp.SetVersion(0x0203, 2, DmdType.DLP9000X, 5));
                Assert.True(dlp.SetCustomerId(7, 1234));
                // DMD type 7 is unknown, so the write is refused.
                Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.SetVersion(1, 2, (DmdType)7, 5)).Message);
                Assert.True(dlp.Connect(out _));
                Assert.Equal((0x0203u, 2u, DmdType.DLP9000X, 5u), (dlp.Version, dlp.N, dlp.DmdType, dlp.ControllerVersion));
                Assert.Equal((7u, 1234u), (dlp.CustomId, dlp.SerialNo));
                // DLP9000X gives 2560 x 1600, and N = 2 gives Tan 0.5.
                Assert.Equal((2560u, 1600u, 2560u), (dlp.FullWidth, dlp.FullHeight, dlp.StrideBits));
                Assert.Equal(0.5, dlp.Tan, 12);
            }
            finally
            {
                dlp.SetVersion(0x0102, 4, DmdType.FHD_G, 4);
                dlp.SetCustomerId(1, 3);
            }
        }

        [Fact]
        public void SetMacAddress_keeps_the_value_modulo_255_and_changes_the_device_mac()
        {
            using var dlp = Connected(3);
            var mac = 300u;
            try
            {
                Assert.True(dlp.SetMacAddress(ref mac));
                // 300 modulo 255 = 45 is written back through the ref argument.
                Assert.Equal(45u, mac);
                var macs = DLPDriver.FindDlpEx(Loopback).Select(d => d.DLPMac).ToList();
                Assert.Contains(Mac(45), macs);
                Assert.DoesNotContain(Mac(3), macs);
                // The open driver still connects after its device's MAC has changed.
                Assert.True(dlp.Connect(out _));
            }
            finally
            {
                mac = 3;
                dlp.SetMacAddress(ref mac);
            }
        }
    }
}
