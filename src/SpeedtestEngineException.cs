using System;

namespace Speedtest.Util
{
    /// <summary>
    /// An engine failure: the message is its Message, and the code stays readable as on Error.
    /// </summary>
    public class SpeedtestEngineException : Exception {
        public readonly int code;

        public SpeedtestEngineException(int code, string message) : base(message)
        {
            this.code = code;
        }
    }
}
