namespace dralato.dlp.driver.interop
{
    /// <summary>
    /// 触发模式
    /// </summary>
    public enum DLPTriggerMode
    {
        None,
        /// <summary>
        /// DMD内置时钟控制，按计算的更新率定时输出
        /// </summary>
        Fpga,
        /// <summary>
        /// 接收host指令输出
        /// </summary>
        Host,
        /// <summary>
        /// 接收外部引脚信号输出
        /// </summary>
        Ext
    }
}
