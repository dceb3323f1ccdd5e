/*
 * Tests the GLE codec. CompressGLE shrinks a long zero run followed by varied bytes, and
 * DecompressGLE gives them back exactly, including empty input as empty output. The pinned-pointer
 * overloads give identical bytes, and malformed input throws the unknown-error message.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace dralato.dlp.driver.interop.Tests
{
    public class GleTests
    {
        /// <summary>
        /// 613 bytes: 600 zeros, three distinct values and ten 0xFF, so the round trip covers both
        /// long runs and single values.
        /// </summary>
        private static readonly byte[] Rows = Enumerable.Repeat((byte)0, 600).Concat(new byte[] { 1, 2, 3 }).Concat(Enumerable.Repeat((byte)0xFF, 10)).ToArray();

        [Fact]
        public void What_CompressGLE_packs_DecompressGLE_gives_back()
        {
            var gle = DLPDriver.CompressGLE(Rows);
            Assert.True(gle.Length < Rows.Length);
            Assert.Equal(Rows, DLPDriver.DecompressGLE(gle));
            Assert.Empty(DLPDriver.DecompressGLE(DLPDriver.CompressGLE(new byte[0])));
        }

        [Fact]
        public void The_pointer_forms_give_the_same()
        {
            // Pinned so the array stays in place while the driver reads it through its address;
            // freed in finally.
            var rows = GCHandle.Alloc(Rows, GCHandleType.Pinned);
            try
            {
                var gle = DLPDriver.CompressGLE(rows.AddrOfPinnedObject(), Rows.Length);
                Assert.Equal(DLPDriver.CompressGLE(Rows), gle);
                var gleHandle = GCHandle.Alloc(gle, GCHandleType.Pinned);
                try
                {
                    Assert.Equal(Rows, DLPDriver.DecompressGLE(gleHandle.AddrOfPinnedObject(), gle.Length));
                }
                finally
                {
                    gleHandle.Free();
                }
            }
            finally
            {
                rows.Free();
            }
        }

        [Fact]
        public void Data_that_is_not_GLE_raises_an_unknown_error()
        {
            // Neither short sequence is valid GLE, and both raise the same message.
            Assert.Equal("未知错误", Assert.ThrowsAny<Exception>(() => DLPDriver.DecompressGLE(new byte[] { 0, 7 })).Message);
            Assert.Equal("未知错误", Assert.ThrowsAny<Exception>(() => DLPDriver.DecompressGLE(new byte[] { 3, 7, 1 })).Message);
        }
    }
}
