namespace dralato.dlp.driver.interop
{
    internal enum ERROR_CODE
    {
        OK = 0,
        /// <summary>
        /// license无效
        /// </summary>
        INVALID_LICENSE = 1,
        /// <summary>
        /// DMD错误
        /// </summary>
        ERROR_COMMAND = 2,
        /// <summary>
        /// 找不到DLP
        /// </summary>
        CANNOT_FIND_DLP = 254,
        /// <summary>
        /// 未知错误
        /// </summary>
        UNKNOWN_ERROR = 255        
    }
}
