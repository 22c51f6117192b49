// Stand-in for Parse.ParseException of the Parse .NET/Unity SDK: a failed call, with the code
// parse-server answered (or ConnectionFailed when it could not be reached).
using System;

namespace Parse
{
    public class ParseException : Exception
    {
        public ParseException(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }

        public ErrorCode Code { get; private set; }

        public enum ErrorCode
        {
            OtherCause = -1,
            InternalServerError = 1,
            ConnectionFailed = 100,
            ObjectNotFound = 101,
            UsernameTaken = 202,
            SessionMissing = 206,
            InvalidSessionToken = 209,
            InvalidLinkedSession = 251,
        }
    }
}
