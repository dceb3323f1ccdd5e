/*
 * Tests the data path of device 6. GLE rows sent as arrays or pinned pointers pile up as buffered
 * rows. Simulated pulses consume those rows and drive the data-ready flag, and the two DDR buffers
 * fill and overflow until Reset. Raw bitmaps and uniformity masks are also loaded, and
 * GenerateScanDataFromBitmap cuts a wide bitmap into DMD-wide strips. Every test gets its device
 * from Reset(), so the counters start at 0.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using static dralato.dlp.driver.interop.Tests.Devices;

namespace dralato.dlp.driver.interop.Tests
{
    /// <summary>
    /// Device 6, a 1920 x 1080 DMD: 240 bytes a row. Each test starts from a reset device.
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// 1920 mirrors at one bit each: 1920 / 8 = 240 bytes a row.
        /// </summary>
        private const int RowBytes = 240;

        /// <summary>
        /// Compresses an all-zero block of the given number of rows; only the row counts matter to
        /// the tests that use it.
        /// </summary>
        private static byte[] Gle(int rows) => DLPDriver.CompressGLE(new byte[rows * RowBytes]);

        /// <summary>
        /// Connects device 6 and clears its buffers; the caller owns the returned driver and
        /// disposes it.
        /// </summary>
        private static DLPDriver Reset()
        {
            var dlp = Connected(6);
            Assert.True(dlp.Reset());
            return dlp;
        }

        [Fact]
        public void Sent_rows_are_buffered_on_the_device()
        {
            using var dlp = Reset();
            var gle = Gle(10);
            // SendData returns the count of compressed bytes taken, not rows.
            Assert.Equal(gle.Length, dlp.SendData(gle));
            // The 30 rows checked below mean the strip forms count the rows given by their last
            // argument, so the four sends add 10, 5, 10 and 5.
            Assert.Equal(gle.Length, dlp.SendStripData(gle, 5));
            // Pinning keeps the array in place while the pointer overloads read it; Free in
            // finally releases it even when an assertion throws.
            var handle = GCHandle.Alloc(gle, GCHandleType.Pinned);
            try
            {
                Assert.Equal(gle.Length, dlp.SendData(handle.AddrOfPinnedObject(), gle.Length));
                Assert.Equal(gle.Length, dlp.SendStripData(handle.AddrOfPinnedObject(), gle.Length, 5));
            }
            finally
            {
                handle.Free();
            }
            Assert.Equal(30, dlp.GetRemainedRows());
            Assert.NotEqual(IntPtr.Zero, dlp.GetSendDataHandler());
            // A single byte is not GLE, so the send raises the unknown-error message and, as the
            // next line checks, buffers nothing.
            Assert.Equal("未知错误", Assert.ThrowsAny<Exception>(() => dlp.SendData(new byte[] { 1 })).Message);
            Assert.Equal(30, dlp.GetRemainedRows());
        }

        [Fact]
        public void Pulses_use_up_buffered_rows()
        {
            using var dlp = Reset();
            dlp.SendData(Gle(30));
            // Read first so that only the increase is checked, whatever count the device already
            // holds.
            var pulses = dlp.GetPsoCount();
            Assert.True(dlp.SetSimPsoCount(12));
            Assert.Equal(pulses + 12, dlp.GetPsoCount());
            // Twelve pulses consume 12 of the 30 rows, leaving 18 rows and 18 pending pulses.
            Assert.Equal((18, 18u), (dlp.GetRemainedRows(), dlp.GetRemaindPsoCount()));
            // True while at least that many rows are buffered: 18 passes and 19 fails.
            Assert.True(dlp.CheckDataReady(18));
            Assert.False(dlp.CheckDataReady(19));
            // A threshold of 20, above the 18 rows buffered, clears the ready flag; lowering it to
            // 18 sets the flag again.
            Assert.True(dlp.SetDataReadyThresholdRows(20));
            Assert.True(dlp.GetRamState(out var state));
            Assert.False(state.DDRDataReady);
            Assert.True(dlp.SetDataReadyThresholdRows(18));
            Assert.True(dlp.GetRamState(out state));
            Assert.True(state.DDRDataReady && state.UnCompressDataDone);
            // 100 pulses exceed the 18 rows left, and both counters stop at 0.
            Assert.True(dlp.SetSimPsoCount(100));
            Assert.Equal((0, 0u), (dlp.GetRemainedRows(), dlp.GetRemaindPsoCount()));
            // Leaves the threshold at 1, since settings stay on the device between tests.
            Assert.True(dlp.SetDataReadyThresholdRows(1));
        }

        [Fact]
        public void The_buffers_fill_then_overflow_until_reset()
        {
            using var dlp = Reset();
            // One row repeated 40000 times fills DDR0 but not DDR1, and it sets neither the full
            // flag nor the overflow flag.
            dlp.SendStripData(Gle(1), 40000);
            Assert.True(dlp.GetRamState(out var state));
            // Takes the fifth and sixth comma-separated fields of the state text, which are the
            // DDR1 and DDR0 full flags.
            Assert.Equal("DDR1满:False,DDR0满:True", string.Join(",", state.ToString().Split(',').Skip(4).Take(2)));
            Assert.False(state.IsFull || state.DataOverflow);
            // 30000 more rows pass the capacity: both flags set, and the row count holds at 65536
            // instead of 70000.
            dlp.SendStripData(Gle(1), 30000);
            Assert.True(dlp.GetRamState(out state));
            Assert.True(state.IsFull && state.DataOverflow);
            Assert.Equal(65536, dlp.GetRemainedRows());
            // Reset clears both the overflow flags and the buffered rows.
            Assert.True(dlp.Reset());
            Assert.True(dlp.GetRamState(out state));
            Assert.False(state.IsFull || state.DataOverflow);
            Assert.Equal(0, dlp.GetRemainedRows());
        }

        [Fact]
        public void ShowBitmap_takes_one_frame()
        {
            using var dlp = Reset();
            // The 100 spare bytes past one frame show that ShowBitmap takes only 240 * 1080 =
            // 259200 bytes.
            var frame = new byte[RowBytes * 1080 + 100];
            Assert.Equal(RowBytes * 1080, dlp.ShowBitmap(frame));
            Assert.Equal(RowBytes * 1080, dlp.ShowBitmapEx(frame, RowBytes, 1080));
            // ShowBitmapEx takes the product of its two size arguments, 100 * 50 = 5000 bytes.
            Assert.Equal(100 * 50, dlp.ShowBitmapEx(frame, 100, 50));
            // 2000 rows exceed the DMD's 1080, so the call is refused.
            Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.ShowBitmapEx(frame, RowBytes, 2000)).Message);
        }

        [Theory]
        [InlineData(8)]
        [InlineData(1)]
        public void GenerateScanDataFromBitmap_cuts_strips_as_wide_as_the_dmd(int bitsPerPixel)
        {
            using var dlp = Reset();
            // 2000 pixels by 3 rows; pixel (0, 0) and pixel (1925, 2) are lit.
            var stride = 2000 * bitsPerPixel / 8;
            var bitmap = new byte[stride * 3];
            // At 8 bits any non-zero byte counts as lit; at 1 bit pixel 0 is the high bit, 0x80.
            bitmap[0] = bitsPerPixel == 8 ? (byte)1 : (byte)0x80;
            // Pixel 1925 in row 2 is byte 1925 at 8 bits, or byte 240 with mask 0x80 >> 5 = 0x04
            // at 1 bit.
            bitmap[2 * stride + 1925 * bitsPerPixel / 8] = bitsPerPixel == 8 ? (byte)9 : (byte)(0x80 >> 1925 % 8);

            var strips = dlp.GenerateScanDataFromBitmap(bitmap, bitsPerPixel, stride, 3);
            // 2000 pixels need two strips of 1920 columns, each holding 3 rows of 240 bytes.
            Assert.Equal(2, strips.Count);
            Assert.All(strips, s => Assert.Equal(RowBytes * 3, s.Length));
            Assert.Equal(new[] { 0 }, Lit(strips[0]));
            // Pixel 1925 falls in the second strip at column 5, so it lands in the first byte of
            // row 2 as bit 0x04 at either depth.
            Assert.Equal(new[] { 2 * RowBytes }, Lit(strips[1]));
            Assert.Equal(0x04, strips[1][2 * RowBytes]);

            // DownToUp reverses the rows in each strip, so the lit bytes move to row 2 of strip 0
            // and row 0 of strip 1.
            strips = dlp.GenerateScanDataFromBitmap(bitmap, bitsPerPixel, stride, 3, ScanDataGenerateDirection.DownToUp);
            Assert.Equal(new[] { 2 * RowBytes }, Lit(strips[0]));
            Assert.Equal(new[] { 0 }, Lit(strips[1]));
        }

        /// <summary>
        /// Indexes of the bytes that hold any set bit.
        /// </summary>
        private static int[] Lit(byte[] strip) => Enumerable.Range(0, strip.Length).Where(i => strip[i] != 0).ToArray();

        [Fact]
        public void Uniformity_mask_and_values()
        {
            using var dlp = Reset();
            // The 4-row mask returns the bytes taken, 960, and sets the mask-loaded flag.
            Assert.Equal(RowBytes * 4, dlp.SendUniformityMask(new byte[RowBytes * 4], RowBytes, 4));
            Assert.True(dlp.GetRamState(out var state));
            Assert.True(state.UniformityMaskLoad);

            // null returns -1 instead of throwing; otherwise the call returns the count of values
            // taken.
            Assert.Equal(-1, dlp.SetUniformity(null));
            Assert.Equal(3, dlp.SetUniformity(new[] { 0, 50, 100 }));
            // Values run from 0 to 100, so 101 is refused.
            Assert.Equal("命令无效或不支持的命令", Assert.ThrowsAny<Exception>(() => dlp.SetUniformity(new[] { 101 })).Message);
            var result = new byte[3];
            var handle = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                // With a pinned output pointer, percentages become bytes: 50 gives 50 * 255 / 100
                // = 127 once truncated. The Scan call with true gives the inverse, 255, 127 and 0.
                Assert.Equal(3, dlp.SetUniformity(new[] { 0, 50, 100 }, UniformityMode.Bmp, false, handle.AddrOfPinnedObject()));
                Assert.Equal(new byte[] { 0, 127, 255 }, result);
                Assert.Equal(3, dlp.SetUniformity(new[] { 0, 50, 100 }, UniformityMode.Scan, true, handle.AddrOfPinnedObject()));
                Assert.Equal(new byte[] { 255, 127, 0 }, result);
            }
            finally
            {
                handle.Free();
            }

            Assert.True(dlp.SetUniformityMaskOffset(12));
            // Offset 1080 is past the last row, so the call fails and 12 stays.
            Assert.False(dlp.SetUniformityMaskOffset(1080));
            Assert.Equal(12, dlp.GetUniformityMaskOffset());
            Assert.True(dlp.SetUniformityMaskEnable(true));
            Assert.True(dlp.GetUniformityMaskEnable());
            Assert.True(dlp.SetUniformityMaskEnable(false));
            Assert.False(dlp.GetUniformityMaskEnable());
        }
    }
}
