/*
 * Mirrors a native device record for interop marshaling: two fixed-size inline name buffers, the
 * player and next pointers, and two 6-byte MAC arrays, with next chaining records into a linked
 * list.
 */
using System;
using System.Runtime.InteropServices;

namespace dralato.dlp.driver.interop
{
    /// <summary>
    /// Field order and SizeConst values fix the native layout, so they must not change; ByValTStr
    /// strings are cut to 511 characters plus terminator, and each byte array marshals as exactly 6
    /// bytes.
    /// </summary>
    internal struct DralatoDevice
    {
        /// <summary>
        /// DLP驱动中NPF虚拟网卡名称，每一个物理网卡都可以产生各自DLP驱动的一个虚拟网卡，底层和DLP通信的接口一般通过设置此值来实现多个DLP的管理，非必填
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string npfName;
        /// <summary>
        /// 物理网卡名称，底层和DLP通信时绑定的接口，必填
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string networkName;
        /// <summary>
        /// 代表DLP的MAC绑定的一个player的指针
        /// </summary>
        public IntPtr dlp;
        /// <summary>
        /// 链接其他设备的指针
        /// </summary>
        public IntPtr next;
        /// <summary>
        /// 入参FlashDLPNetwork中和指定DLP的MAC地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] networkInterfaceMac;
        /// <summary>
        /// 出参FlashDLPNetwork返回搜到的DLP的MAC地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] dlpMac;
    }
}
