/*
 * Internal exception type that adds nothing to Exception beyond its message.
 */
using System;

namespace dralato.dlp.driver.interop
{
    internal class InvalidDlpException : Exception
    {
        public InvalidDlpException(string msg) : base(msg)
        {
        }
    }
}
