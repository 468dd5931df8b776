// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParseException, the error a faulted
// Parse task carries. The game reads only its Message (ParseHelper.CorrectException).
using System;

namespace Parse
{
    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            OtherCause = -1,
            ConnectionFailed = 100,
            ObjectNotFound = 101,
            InvalidQuery = 102,
            InvalidEmailAddress = 125,
            ScriptFailed = 141,
            ValidationFailed = 142,
            UsernameMissing = 200,
            PasswordMissing = 201,
            UsernameTaken = 202,
            EmailTaken = 203,
            EmailMissing = 204,
            EmailNotFound = 205,
            SessionMissing = 206,
            MustCreateUserThroughSignup = 207,
            InvalidSessionToken = 209,
        }

        public ParseException(ErrorCode code, string message, Exception cause = null)
            : base(message, cause)
        {
            Code = code;
        }

        public ErrorCode Code { get; private set; }
    }
}
