// Stand-in for the Parse SDK's ParseException: a failed Parse call with an error code.
using System;

namespace Parse
{
    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            OtherCause = -1,
            InvalidArguments = 1,
            SessionMissing = 2,
            SessionExpired = 3,
            ScriptFailed = 4,
            UnknownFunction = 5
        }

        public ParseException(ErrorCode code, string message, Exception innerException = null)
            : base(message, innerException)
        {
            Code = code;
        }

        public ErrorCode Code { get; private set; }
    }
}
