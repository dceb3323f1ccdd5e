/*
 * Lists two transmission choices, adaptive speed or user settings, each with a display
 * description.
 */
using System.ComponentModel;

namespace dralato.dlp.driver.interop
{
    public enum TransmissionMode
    {
        [Description("自适应")]
        SpeedAdaptation,
        [Description("用户设定")]
        UserSettings,
    }
}
