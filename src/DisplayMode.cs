/*
 * Holds three display flags as bytes in a sequential, 4-byte packed layout for native interop,
 * each exposed as a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace dralato.dlp.driver.interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DisplayMode
    {
        /// <summary>
        /// Field order sets the native layout and differs from the property order; reordering these
        /// fields changes what native code reads.
        /// </summary>
        private byte _inverse;
        private byte _mirror;
        private byte _reverse;

        /// <summary>
        /// 反向
        /// </summary>
        public bool Reverse
        {
            get => _reverse != 0;
            // Stores true as 1 and false as 0; the getters treat any nonzero byte as true.
            set => _reverse = Convert.ToByte(value);
        }

        /// <summary>
        /// 镜像
        /// </summary>
        public bool Mirror
        {
            get => _mirror != 0;
            set => _mirror = Convert.ToByte(value);
        }

        /// <summary>
        /// 反图
        /// </summary>
        public bool Inverse
        {
            get => _inverse != 0;
            set => _inverse = Convert.ToByte(value);
        }

        public override string ToString()
        {
            return $"反向={Reverse},镜像={Mirror},反图={Inverse}";
        }
    }
}
