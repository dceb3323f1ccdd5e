namespace dralato.dlp.driver.interop
{
    /// <summary>
    /// 扫描亮度数据的生成方向。
    /// 和扫描模式这个方向会影响生成的数据，以及颠倒之后配置的AGE，使DMD正确显示图片。
    /// </summary>
    public enum ScanDataGenerateDirection
    {
        /// <summary>
        /// 从上到下。
        /// </summary>
        UpToDown,
        /// <summary>
        /// 从下到上。
        /// </summary>
        DownToUp
    }
}
