using System;

namespace dralato.dlp.driver.interop {
    /// <summary>
    /// DLP连接状态
    /// </summary>
    [Flags]
    public enum ConnectStatus{
        /// <summary> 
        /// 初始化成功
        /// </summary> 
        CONNECT_OK = 0,
        /// <summary> 
        /// 通讯通道初始化失败
        /// </summary>
        COMM_ERROR = 1,
        /// <summary> 
        /// DDR或者DMD初始化失败
        /// </summary>
        DDR_OR_DMD_INITIAL_ERROR = 2,
        /// <summary> 
        /// 版本检测失败
        /// </summary>
        VERSION_ERROR = 4,
        /// <summary> 
        /// 自定义错误
        /// </summary>
        CUSTOM_ERROR = 8
    }
}
