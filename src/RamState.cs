/*
 * Mirrors a device status block as a read-only struct whose sequential layout with 4-byte packing
 * suits interop marshalling. Each byte field is a flag that the properties expose as a bool, true
 * for any nonzero value. Two wider fields carry raw feedback numbers. ToString joins most flags
 * and both numbers into one line for logging.
 */
using System.Runtime.InteropServices;

namespace dralato.dlp.driver.interop {
    /// <summary>
    /// DMD内部状态机,具体参见(dralato-dlp-chip-reference.pdf 的 控制FPGA寄存器章节) 
    /// 使用本结构体反向提示开发者的设计缺陷 
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RamState {
        /// <summary>
        /// All fields are readonly and have no constructor, so only marshalling fills them; a
        /// default instance reads every flag as false and both numbers as zero.
        /// </summary>
        readonly byte _allDdrInit;
        readonly byte _selfProtection;
        /// <summary>
        /// No property or ToString reads this byte, but it holds its place in the layout; removing
        /// it would shift every later field by one byte.
        /// </summary>
        readonly byte _reserved;
        readonly byte _overSpeed;
        /// <summary>
        /// IsFull reads only this byte; the DDR0 byte below is shown only by ToString.
        /// </summary>
        readonly byte _isDdr1Full;
        readonly byte _isDdr0Full;
        readonly byte _isDdr1Init;
        readonly byte _isDdr0Init;
        readonly byte _isSelfProtectionOn;
        readonly byte _dmdInitDone;
        readonly byte _dmdCompressDataDone;
        readonly byte _isDdrDataReady;
        readonly byte _isDdrDataInnerReady;
        readonly byte _isEncryOk;
        /// <summary>
        /// With Pack = 4 the fourteen preceding bytes fill offsets 0 to 13, so this uint starts at
        /// offset 16 after two padding bytes.
        /// </summary>
        readonly uint _innerconnectedDMD; /*InnerConnectedDMD*/
        /// <summary>
        /// These three bytes take offsets 20 to 22, leaving one padding byte before the int.
        /// </summary>
        readonly byte _isDataOverflow;/*DataOverflow*/
        readonly byte _overclockMode;
        readonly byte _uniformityMaskLoad;
        /// <summary>
        /// This int sits at offset 24, making the struct 28 bytes long, and ToString prints it as
        /// eight hex digits, so 255 shows as Data=0x000000FF.
        /// </summary>
        readonly int _originData;


        /// <summary>
        /// 所有DDR完成出初始化(不需要所有的DDR,处于不同工作状态的DDR的状态标志位不同,为了简化检测流程,不再区分)
        /// </summary>
        public bool IsDDRInit => _allDdrInit != 0;

        /// <summary>
        /// 自保护过流标志
        /// </summary>
        public bool SelfProtection => _selfProtection != 0;

        /// <summary>
        /// DMD是否超速，超速后会提供降频保护
        /// </summary>
        public bool OverSpeed => _overSpeed != 0;

        /// <summary>
        /// Tow DDRs are full.
        /// </summary>
        public bool IsFull => _isDdr1Full != 0;

        /// <summary> 
        /// DDR0完成初始化 
        /// </summary> 
        public bool IsDdr0Init => _isDdr0Init != 0;

        /// <summary> 
        /// DDR1完成初始化 
        /// </summary> 
        public bool IsDdr1Init => _isDdr1Init != 0;

        /// <summary> 
        /// 自保护已经启用,不应该参考此位进行判断,只应该参考DLPDriver对象接口
        /// </summary>
        [System.Obsolete("请勿通过此标识判断自保护使能,通过DLPDriver对象接口判断.")]
        public bool IsSelfProtectionOn => _isSelfProtectionOn != 0;

        /// <summary> 
        /// DMD初始化完成 
        /// </summary>
        public bool DMDInit => _dmdInitDone != 0;

        /// <summary> 
        /// 压缩数据解压完成
        /// </summary> 
        public bool UnCompressDataDone => _dmdCompressDataDone != 0;

        /// <summary> 
        /// 数据DMD数据
        /// </summary> 
        public bool DDRDataReady => _isDdrDataReady != 0;

        /// <summary> 
        /// 数据DMD数据就绪(内部)
        /// </summary>
        [System.Obsolete("内部使用")]
        public bool DDRInnerDataReady => _isDdrDataInnerReady != 0;

        /// <summary> 
        /// 已加密数据已正确解密
        /// </summary> 
        public bool EncryOk => _isEncryOk != 0;

        /// <summary> 
        /// 用于测试程序和硬件连接的内部反馈数据 
        /// </summary> 
        public int OriginData => _originData;

        /// <summary> 
        /// 用于测试程序和硬件连接的内部反馈数据 
        /// </summary> 
        public uint InnerConnectedDMD => _innerconnectedDMD;

        /// <summary> 
        /// 输入数据溢出 
        /// </summary> 
        public bool DataOverflow => _isDataOverflow != 0;

        /// <summary> 
        /// Overclock DMD is On
        /// </summary> 
        public bool OverclockMode/*超频运行*/ => _overclockMode != 0;

        /// <summary>
        /// Is uniformity mask data loaded?
        /// </summary> 
        public bool UniformityMaskLoad /*均匀性已经载入*/ => _uniformityMaskLoad != 0;

        /// <summary>
        /// Reads the fields directly, so it raises no Obsolete warnings, and it leaves out the
        /// reserved byte and the self-protection-enabled byte.
        /// </summary>
        public override string ToString() {
            return $"所有DDR初始化完成:{_allDdrInit != 0}," +
                $"超频模式:{_overclockMode != 0}," +
                $"自保护正在运行:{_selfProtection != 0}," +
                $"DMD超速:{_overSpeed != 0}," +
                $"DDR1满:{_isDdr1Full != 0}," +
                $"DDR0满:{_isDdr0Full != 0}," +
                $"DDR1初始化完成:{_isDdr1Init != 0}," +
                $"DDR0初始化完成:{_isDdr0Init != 0}," +
                $"DMD初始化完成:{_dmdInitDone != 0}," +
                $"数据重组完成:{_dmdCompressDataDone != 0}," +
                $"扫描数据准备好:{_isDdrDataReady != 0}," +
                $"扫描数据准备好-内部:{_isDdrDataInnerReady != 0}," +
                $"数据溢出:{_isDataOverflow != 0}," +
                $"数据验证通过:{_isEncryOk != 0}," +
                $"均匀性模版数据已载入:{_uniformityMaskLoad != 0}," +
                $"InnerConnected={_innerconnectedDMD}," +
                $"Data=0x{_originData:X8}.";
        }
    }
}
