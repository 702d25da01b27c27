/*
 * Licensing's exception, carrying an ErrorCode and the arguments for its details.
 */
using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Licensing
{
    public sealed class LicensingException : BaseException
    {
        public LicensingException(ErrorCode errorCode, params object[] args)
            : base(errorCode, args)
        {
        }

        public LicensingException(Exception innerException, ErrorCode errorCode, params object[] args)
            : base(innerException, errorCode, args)
        {
        }

        /// <summary>
        /// Wraps any exception as UnexpectedError, passing its message as the detail argument.
        /// </summary>
        public LicensingException(Exception innerException)
            : base(innerException, ErrorCode.UnexpectedError, innerException.Message)
        {
        }
    }
}
