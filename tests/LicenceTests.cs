/*
 * Tests the licence calls with no licence installed: the description, a request text naming the
 * machine, a refused update and a refused encryption step on device 1. It also checks
 * IsSystemAdministrator against the privilege of the process.
 */
using System;
using Xunit;

namespace dralato.dlp.driver.interop.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void The_licence_stays_in_force()
        {
            Assert.Equal("No valid licence is installed.", DLPDriver.GetLicenseDescription());
            Assert.Equal(0, DLPDriver.GetLicenseInfo(out var request));
            Assert.Contains(Environment.MachineName, request);
            // Feeding the request back as a licence fails with a non-zero result.
            Assert.NotEqual(0, DLPDriver.UpdateLicenseInfo(request));
            using var dlp = Devices.Connected(1);
            Assert.Equal("DLP授权无效", Assert.ThrowsAny<Exception>(() => dlp.EncryptProcess()).Message);
        }

        [Fact]
        public void IsSystemAdministrator_tells_whether_the_process_runs_as_root()
        {
            Assert.Equal(Environment.IsPrivilegedProcess, DLPDriver.IsSystemAdministrator());
        }
    }
}
