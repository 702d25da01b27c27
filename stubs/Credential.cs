// Stands in for the TrackIt credentials library (TrackIt.Core.Credential).
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Credential
{
    public sealed class SecurityCredentials
    {
        public SecurityCredentials(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A component's name and password, as it signs in; the sign-in stand-in reads only the name.
    /// </summary>
    public sealed class ComponentName
    {
        public ComponentName(string name, string password)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class CredentialsErrorCode : ErrorCode
    {
        public static readonly CredentialsErrorCode NoCredentialsInContext = new CredentialsErrorCode(4001, "NoCredentialsInContext", "No credentials are held for this thread.");

        private CredentialsErrorCode(int code, string name, string message)
            : base(code, name, message, null)
        {
        }
    }

    public sealed class CredentialsNotInContextException : BaseException
    {
        public CredentialsNotInContextException(ErrorCode errorCode, params object[] args)
            : base(errorCode, args)
        {
        }
    }
}
