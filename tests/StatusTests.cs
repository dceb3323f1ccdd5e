/*
 * Tests status and configuration calls on device 5. They cover the RAM state flags and register 0,
 * the register range and FPGA temperature, self-protection on overspeed and the compensation
 * value. They also cover per-handle transmission settings, brightness reduction and firmware
 * upload progress. Tests that change speed or protection restore them in finally, because device
 * state persists.
 */
using System;
using System.Collections.Generic;
using Xunit;
using static dralato.dlp.driver.interop.Tests.Devices;

namespace dralato.dlp.driver.interop.Tests
{
    /// <summary>
    /// Device 5.
    /// </summary>
    public class StatusTests
    {
        [Fact]
        public void RamState_follows_the_device()
        {
            using var dlp = Connected(5);
            // Register 0 feeds OriginData in the RAM state and its text form.
            Assert.True(dlp.SetReg(0, 0xABCD));
            Assert.True(dlp.GetRamState(out var state));
            Assert.True(state.IsDDRInit && state.IsDdr0Init && state.IsDdr1Init && state.DMDInit);
            Assert.Equal((uint)DmdType.FHD_G, state.InnerConnectedDMD);
            Assert.Equal(0xABCD, state.OriginData);
            Assert.False(state.EncryOk);
            // The text shows the DMD code FHD_G as 2 and prints the register as eight hex digits.
            Assert.Contains("InnerConnected=2,Data=0x0000ABCD.", state.ToString());
        }

        [Fact]
        public void Registers_and_temperature()
        {
            using var dlp = Connected(5);
            Assert.True(dlp.SetReg(255, 42));
            Assert.Equal(42u, dlp.GetReg(255));
            // Registers run from 0 to 255, so 256 is refused.
            Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.GetReg(256)).Message);
            var cool = dlp.GetFpgaTemperature();
            // Overclock raises the reported temperature and sets the OverclockMode flag.
            Assert.True(dlp.SetOverclock(true));
            Assert.True(dlp.GetFpgaTemperature() > cool);
            Assert.True(dlp.GetRamState(out var state));
            Assert.True(state.OverclockMode);
            Assert.True(dlp.SetOverclock(false));
        }

        [Fact]
        public void Self_protection_trips_when_the_dmd_runs_too_fast()
        {
            using var dlp = Connected(5);
            try
            {
                Assert.True(dlp.SetSelfProtectionEnableStatus(true));
                Assert.True(dlp.GetSelfProtectionEnableStatus());
                // An interval of 1 runs the DMD too fast, so with protection on, both OverSpeed
                // and SelfProtection set.
                Assert.True(dlp.SetFpgaTrigerInterval(1u));
                Assert.True(dlp.GetRamState(out var state));
                Assert.True(state.OverSpeed && state.SelfProtection);
                // Overclock mode clears both flags at the same interval.
                Assert.True(dlp.SetOverclock(true));
                Assert.True(dlp.GetRamState(out state));
                Assert.False(state.OverSpeed || state.SelfProtection);
                Assert.True(dlp.SetSelfProtectionEnableStatus(false));
                Assert.False(dlp.GetSelfProtectionEnableStatus());
            }
            finally
            {
                dlp.SetOverclock(false);
                // Puts back a slower interval for the tests that follow.
                dlp.SetFpgaTrigerInterval(10u);
            }
        }

        [Fact]
        public void SetCompensationValue_writes_back_the_pixel_size_taken()
        {
            using var dlp = Connected(5);
            var size = 300;
            // The size written back is clamped to 255 when enabling, and set to 0 when disabling.
            Assert.True(dlp.SetCompensationValue(true, ref size));
            Assert.Equal(255, size);
            size = 12;
            Assert.True(dlp.SetCompensationValue(false, ref size));
            Assert.Equal(0, size);
        }

        [Fact]
        public void Transmission_settings_are_kept_per_handle_without_a_connection()
        {
            // No Connect is made: these settings live on each handle, so a second handle to the
            // same device keeps its defaults, among them SpeedAdaptation.
            using var dlp = new DLPDriver(Loopback, Mac(5));
            using var other = new DLPDriver(Loopback, Mac(5));
            dlp.SetPacketSize(1500);
            dlp.SetPacketCount(4);
            dlp.SetPacketInterval(3);
            dlp.SetTransmissionMode(TransmissionMode.UserSettings);
            Assert.Equal((1500, 4, 3, TransmissionMode.UserSettings),
                (dlp.GetPacketSize(), dlp.GetPacketCount(), dlp.GetPacketInterval(), dlp.GetTransmissionMode()));
            Assert.NotEqual(1500, other.GetPacketSize());
            Assert.Equal(TransmissionMode.SpeedAdaptation, other.GetTransmissionMode());
            // A size of 10 and a count of 0 are refused, and the earlier values stay.
            Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.SetPacketSize(10)).Message);
            Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.SetPacketCount(0)).Message);
            Assert.Equal(1500, dlp.GetPacketSize());
        }

        [Fact]
        public void Brightness_reduction()
        {
            using var dlp = Connected(5);
            Assert.True(dlp.SetReduceRatio(ReduceRatio.Quarter));
            Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.SetReduceRatio((ReduceRatio)4)).Message);
            Assert.True(dlp.SetReduceParameter(0, 1080, 0, 1920));
            // These bounds return false rather than throwing.
            Assert.False(dlp.SetReduceParameter(0, 100, 200, 100));
        }

        [Fact]
        public void UpdateFireware_reports_progress()
        {
            using var dlp = Connected(5);
            var progress = new List<(int, int, int)>();
            // 10000 bytes go up in 4096-byte blocks, and after each block the callback reports
            // bytes sent, the total and code 0: 4096, 8192, then 10000.
            Assert.True(dlp.UpdateFireware(new byte[10000], (current, max, code) => progress.Add((current, max, code))));
            Assert.Equal(new[] { (4096, 10000, 0), (8192, 10000, 0), (10000, 10000, 0) }, progress);
            // Empty firmware fails before any progress is reported.
            Assert.False(dlp.UpdateFireware(new byte[0], (current, max, code) => progress.Add((current, max, code))));
            Assert.Equal(3, progress.Count);
        }
    }
}
