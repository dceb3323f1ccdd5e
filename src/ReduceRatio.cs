using System.ComponentModel;

namespace dralato.dlp.driver.interop
{
    public enum ReduceRatio
    {
        /// <summary>
        /// 不衰减
        /// </summary>
        [Description("不衰减")]
        None,
        /// <summary>
        /// 衰减1/16
        /// </summary>
        [Description("衰减1/16")]
        Sixteenth,
        /// <summary>
        /// 衰减1/8
        /// </summary>
        [Description("衰减1/8")]
        Eighth,
        /// <summary>
        /// 衰减1/4
        /// </summary>
        [Description("衰减1/4")]
        Quarter
    }
}
