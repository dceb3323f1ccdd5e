/*
 * Declares a callback that reports progress as current out of max, plus a code.
 */
namespace dralato.dlp.driver.interop
{
    public delegate void ProgressEventHandler(int current, int max, int code);

}
