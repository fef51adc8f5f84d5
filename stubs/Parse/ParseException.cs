// Stand-in for Parse's ParseException: the error a failed Parse task carries, with its error code.
using System;

namespace Parse {
    public class ParseException : Exception {
        public enum ErrorCode {
            OtherCause = -1,
            ObjectNotFound = 101,
            InvalidQuery = 102,
            MissingObjectId = 104,
            UsernameMissing = 200,
            PasswordMissing = 201,
            UsernameTaken = 202,
            UserCannotBeAlteredWithoutSession = 206
        }

        public ParseException(ErrorCode code, string message) : base(message) {
            Code = code;
        }

        public ErrorCode Code { get; private set; }
    }
}
