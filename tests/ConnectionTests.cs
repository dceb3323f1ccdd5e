/*
 * Tests connecting to devices on the loopback adapter. A MAC with no device behind it fails with a
 * communication error, and Connect fills the identity and geometry properties. A device given a
 * bad identity reports combined status flags, which either fail Connect or are accepted when
 * errors are not raised. Close rejects later commands, and Dispose empties the instance. The test
 * that changes device 2's identity restores it in finally, because device state outlives each
 * test.
 */
using System;
using Xunit;
using static dralato.dlp.driver.interop.Tests.Devices;

namespace dralato.dlp.driver.interop.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void A_device_that_is_not_there_does_not_connect()
        {
            // No device ends in 0x77, yet the constructor still keeps the MAC it was given; only
            // Connect finds the device missing.
            using var dlp = new DLPDriver(Loopback, Mac(0x77));
            Assert.Equal(Mac(0x77), dlp.DLPMac);
            Assert.False(dlp.Connect(out var status));
            Assert.Equal(ConnectStatus.COMM_ERROR, status);
            // With raiseErrorIfNotOk false the call still fails here, and the status only has to
            // include COMM_ERROR rather than equal it.
            Assert.False(dlp.Connect(out status, raiseErrorIfNotOk: false));
            Assert.True(status.HasFlag(ConnectStatus.COMM_ERROR));
        }

        [Fact]
        public void Connect_reads_the_device_information()
        {
            using var dlp = Connected(2);
            Assert.Equal(0x0102u, dlp.Version);
            Assert.Equal(2u, dlp.SerialNo);
            Assert.Equal(1u, dlp.CustomId);
            Assert.Equal(DmdType.FHD_G, dlp.DmdType);
            Assert.Equal(4u, dlp.ControllerVersion);
            // N of 4 gives Tan 0.25 and Cot 4, so the angle is atan(0.25), and Sin and Cos are
            // checked against it to 12 digits.
            Assert.Equal(4u, dlp.N);
            Assert.Equal(0.25, dlp.Tan, 12);
            Assert.Equal(4, dlp.Cot, 12);
            Assert.Equal(Math.Atan(0.25), dlp.Rad, 12);
            Assert.Equal(Math.Sin(dlp.Rad), dlp.Sin, 12);
            Assert.Equal(Math.Cos(dlp.Rad), dlp.Cos, 12);
            Assert.Equal((1920u, 1080u), (dlp.FullWidth, dlp.FullHeight));
            Assert.Equal(10.8, dlp.PixelSize, 12);
            Assert.Equal(1920u, dlp.StrideBits);
            // GridSize is PixelSize times Sin: 10.8 * sin(atan 0.25) ≈ 10.8 * 0.2425 ≈ 2.62.
            Assert.Equal(dlp.PixelSize * dlp.Sin, dlp.GridSize, 12);
        }

        [Fact]
        public void Connect_status_bits_close_or_load_as_asked()
        {
            using var dlp = Connected(2);
            try
            {
                // N of 3 with DMD_NONE makes the next Connect report both the version error and
                // the DDR or DMD initial error.
                Assert.True(dlp.SetVersion(0, 3, DmdType.DMD_NONE, 4));
                Assert.False(dlp.Connect(out var status));
                Assert.Equal(ConnectStatus.VERSION_ERROR | ConnectStatus.DDR_OR_DMD_INITIAL_ERROR, status);
                // After that failed Connect, a command such as GetDataBitsWidth is refused with
                // the message these tests expect for a rejected command.
                Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.GetDataBitsWidth()).Message);

                // The same flags with raiseErrorIfNotOk false make Connect return true, and the
                // properties then hold what was read, including FullWidth 0 for no DMD.
                Assert.True(dlp.Connect(out status, raiseErrorIfNotOk: false));
                Assert.Equal(ConnectStatus.VERSION_ERROR | ConnectStatus.DDR_OR_DMD_INITIAL_ERROR, status);
                Assert.Equal((0u, 3u, DmdType.DMD_NONE, 0u), (dlp.Version, dlp.N, dlp.DmdType, dlp.FullWidth));
            }
            finally
            {
                // Puts device 2 back to the identity the other tests connect with.
                dlp.SetVersion(0x0102, 4, DmdType.FHD_G, 4);
            }
        }

        [Fact]
        public void Close_reset_and_dispose()
        {
            var dlp = Connected(2);
            Assert.True(dlp.Reset());
            dlp.Close();
            // After Close the handle still exists, but device commands are refused.
            Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.Reset()).Message);
            dlp.Dispose();
            // Dispose zeroes Pointer, and any later call raises the empty-instance message
            // instead.
            Assert.Equal(IntPtr.Zero, dlp.Pointer);
            Assert.Equal("DLP实例为空", Assert.ThrowsAny<Exception>(() => dlp.Connect(out _)).Message);
        }

        [Fact]
        public void Data_format_figures_follow_the_geometry()
        {
            using var dlp = Connected(2);
            // Padding is StrideBits minus FullWidth, which is 0 for the 1920-wide FHD_G.
            Assert.Equal((int)(dlp.StrideBits - dlp.FullWidth), dlp.GetPaddingBits());
            Assert.Equal(64u, dlp.GetDataBitsWidth());
            Assert.Equal(32u, dlp.GetTriangleDataBitsWidth());
            // Both box sides are PixelSize * (Cos + Sin) ≈ 10.8 * (0.970 + 0.243) ≈ 13.1; the
            // triangle width drops the Sin term.
            Assert.Equal(dlp.PixelSize * (dlp.Cos + dlp.Sin), dlp.GetFaculaBoundingBoxWidth(), 12);
            Assert.Equal(dlp.PixelSize * (dlp.Cos + dlp.Sin), dlp.GetFaculaBoundingBoxHeight(), 12);
            Assert.Equal(dlp.PixelSize * dlp.Cos, dlp.GetTriangleFaculaBoundingBoxWidth(), 12);
        }
    }
}
