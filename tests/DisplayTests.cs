/*
 * Tests the display window, mode, trigger and speed settings of device 4. The local Connected
 * helper writes an identity (N, DMD type and controller version) and reconnects, so the driver's
 * rules follow that identity. Row counts must be multiples of N, or of 2^N − 1 on controller
 * version 5, and XGA forces a fixed window. The base velocity follows the trigger interval.
 */
using System;
using Xunit;
using static dralato.dlp.driver.interop.Tests.Devices;

namespace dralato.dlp.driver.interop.Tests
{
    /// <summary>
    /// Device 4; each test sets the identity it needs.
    /// </summary>
    public class DisplayTests
    {
        private static DLPDriver Connected(uint n, DmdType dmd, uint controllerVersion)
        {
            var dlp = Devices.Connected(4);
            // SetVersion only takes effect at the next Connect, so the helper reconnects.
            Assert.True(dlp.SetVersion(0x0102, n, dmd, controllerVersion));
            Assert.True(dlp.Connect(out _));
            return dlp;
        }

        [Fact]
        public void SetDisplayRows_asks_for_a_multiple_of_N()
        {
            using var dlp = Connected(4, DmdType.FHD_G, 4);
            // Neither 102 nor 0 is a multiple of N = 4, so with exceptions on, both calls throw.
            Assert.Contains("must be divided by 4", Assert.ThrowsAny<Exception>(() => dlp.SetDisplayRows(8, 102)).Message);
            Assert.Contains("must be divided by 4", Assert.ThrowsAny<Exception>(() => dlp.SetDisplayRows(8, 0)).Message);
            // Without exceptions the count is rounded down instead, from 102 to 100.
            Assert.True(dlp.SetDisplayRows(8, 102, throwException: false));
            Assert.Equal((8u, 100u, 100u), (dlp.StartRowNum, dlp.Rows, dlp.GetDisplayRows()));
            // A count below N rounds up to N, so 3 becomes 4.
            Assert.True(dlp.SetDisplayRows(0, 3, throwException: false));
            Assert.Equal(4u, dlp.GetDisplayRows());
            // Start 1000 plus 100 rows passes 1080, so the call throws and the earlier 4 rows
            // stay.
            Assert.Contains("more than 1080", Assert.ThrowsAny<Exception>(() => dlp.SetDisplayRows(1000, 100)).Message);
            Assert.Equal(4u, dlp.GetDisplayRows());
        }

        [Fact]
        public void SetDisplayRows_on_controller_version_5_asks_for_a_multiple_of_2_to_the_N_less_1()
        {
            using var dlp = Connected(3, DmdType.FHD_G, 5);
            // With N = 3 on controller version 5 the divisor is 2^3 − 1 = 7, and 20 rounds down to
            // 14.
            Assert.Contains("must be divided by 7", Assert.ThrowsAny<Exception>(() => dlp.SetDisplayRows(0, 20)).Message);
            Assert.True(dlp.SetDisplayRows(0, 20, throwException: false));
            Assert.Equal(14u, dlp.GetDisplayRows());
            // 21 = 3 * 7 is taken as it is.
            Assert.True(dlp.SetDisplayRows(0, 21));
            Assert.Equal(21u, dlp.GetDisplayRows());
        }

        [Fact]
        public void SetDisplayRows_on_XGA_forces_336_rows_from_at_most_row_432()
        {
            using var dlp = Connected(4, DmdType.XGA, 4);
            // On XGA the 5 rows asked for become 336 starting at 432; a start of 433 throws.
            Assert.True(dlp.SetDisplayRows(432, 5));
            Assert.Equal((432u, 336u, 336u), (dlp.StartRowNum, dlp.Rows, dlp.GetDisplayRows()));
            Assert.Contains("more than 432", Assert.ThrowsAny<Exception>(() => dlp.SetDisplayRows(433, 336)).Message);
        }

        [Fact]
        public void The_display_window_columns_mode_and_float()
        {
            using var dlp = Connected(4, DmdType.FHD_G, 4);
            Assert.True(dlp.SetDisplayColumns(64, 1024));
            Assert.Equal(1024u, dlp.GetDisplayColumns());
            // GetDisplayrColumns reports the same count as GetDisplayColumns.
            Assert.Equal(1024u, dlp.GetDisplayrColumns());
            // Start 1900 plus 64 columns passes 1920, so the call fails and 1024 stays.
            Assert.False(dlp.SetDisplayColumns(1900, 64));
            Assert.Equal(1024u, dlp.GetDisplayColumns());
            // Reset restores the full 1920 x 1080 window.
            Assert.True(dlp.Reset());
            Assert.Equal((1920u, 1080u), (dlp.GetDisplayColumns(), dlp.GetDisplayRows()));

            Assert.True(dlp.Seek(16));
            Assert.True(dlp.SetDisplayMode(new DisplayMode { Mirror = true, Reverse = true }));
            // Float clears the DMD's initialised flag until the next Connect sets it again.
            Assert.True(dlp.Float());
            Assert.True(dlp.GetRamState(out var state));
            Assert.False(state.DMDInit);
            Assert.True(dlp.Connect(out _));
            Assert.True(dlp.GetRamState(out state));
            Assert.True(state.DMDInit);
        }

        [Fact]
        public void Trigger_mode_interval_and_pitch()
        {
            using var dlp = Connected(4, DmdType.FHD_G, 4);
            Assert.True(dlp.SetTriger(DLPTriggerMode.Fpga));
            // 9 is no trigger mode, so the call is refused.
            Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.SetTriger((DLPTriggerMode)9)).Message);
            Assert.True(dlp.SetDisplayPitch(2));
            Assert.True(dlp.SetFpgaTrigerInterval(5u));
            // The base velocity is GridSize * 100 / interval, so an interval of 5 gives GridSize *
            // 20.
            Assert.Equal(dlp.GridSize * 100 / 5, dlp.GetBaseVelocity(20, 120), 9);
            // After the double overload with 400.0, the divisor becomes 2.
            Assert.True(dlp.SetFpgaTrigerInterval(400.0));
            Assert.Equal(dlp.GridSize * 100 / 2, dlp.GetBaseVelocity(20, 120), 9);
            // An interval of 0 is refused, and the velocity keeps its last value.
            Assert.False(dlp.SetFpgaTrigerInterval(0u));
            Assert.Equal(dlp.GridSize * 100 / 2, dlp.GetBaseVelocity(20, 120), 9);
        }
    }
}
