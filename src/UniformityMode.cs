namespace dralato.dlp.driver.interop
{
    /// <summary>
    /// 单元一致性模式
    /// </summary>
    public enum UniformityMode
    {
        /// <summary>
        /// 帧显。
        /// </summary>
        Bmp,
        /// <summary>
        /// 扫描。
        /// </summary>
        Scan
    }
}
