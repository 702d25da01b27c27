// Stands in for the TrackIt framework's error handling (TrackIt.Framework.ErrorHandling).
using System;
using System.Globalization;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// An error's code and message; each service derives its own codes.
    /// </summary>
    public class ErrorCode
    {
        public static readonly ErrorCode ComponentInitializationError = new ErrorCode(1001, "ComponentInitializationError", "The component could not be initialized.", "Part: {0}.");
        public static readonly ErrorCode UnexpectedError = new ErrorCode(1002, "UnexpectedError", "An unexpected error occurred.", "Details: {0}");

        private readonly string _details;

        protected ErrorCode(int code, string name, string message, string details)
        {
            Code = code;
            Name = name;
            Message = message;
            _details = details;
        }

        public int Code { get; private set; }

        public string Name { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// The message, followed by its details when arguments are given.
        /// </summary>
        public string Format(object[] args)
        {
            if (null == _details || null == args || 0 == args.Length)
            {
                return Message;
            }
            return Message + " " + string.Format(CultureInfo.InvariantCulture, _details, args);
        }

        public override string ToString()
        {
            return Name + " (" + Code + ")";
        }
    }

    /// <summary>
    /// The base of the framework's exceptions: an exception with its ErrorCode.
    /// </summary>
    public class BaseException : Exception
    {
        public BaseException(ErrorCode errorCode, params object[] args)
            : this((Exception)null, errorCode, args)
        {
        }

        public BaseException(Exception innerException, ErrorCode errorCode, params object[] args)
            : base(errorCode.Format(args), innerException)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; private set; }
    }
}
