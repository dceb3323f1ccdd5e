using System.ComponentModel;

namespace dralato.dlp.driver.interop
{
    public enum DmdType:uint
    {
        /// <summary>
        /// 未知
        /// </summary>
        [Description("未知")]
        DMD_NONE = 0,
        /// <summary>
        /// XGA 1024 * 768
        /// </summary>
        [Description("XGA")]
        XGA = 1,
        /// <summary>
        /// 1080p 9600全亮
        /// </summary>
        [Description("1080P-G")]
        FHD_G = 2,
        /// <summary>
        /// 1080p 9600全暗
        /// </summary>
        [Description("1080P-B")]
        FHD_B = 3,
        /// <summary>
        /// DLP6500
        /// </summary>
        [Description("DLP6500")]
        DLP6500 = 14,
        /// <summary>
        /// DLP9000X
        /// </summary>
        [Description("DLP9000X")]
        DLP9000X = 15
    }
}
