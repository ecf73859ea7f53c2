using System;

namespace Dralevio.Common.Net
{
    /// <summary>
    /// A failed RAS (dial-up) call; ErrorCode is the RAS error code, e.g. 603 when a buffer is too
    /// small.
    /// </summary>
    [Serializable]
    public class k_RasException : Exception
    {
        public k_RasException(int ai_ErrorCode)
            : base("RAS error " + ai_ErrorCode + ".")
        {
            ErrorCode = ai_ErrorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
