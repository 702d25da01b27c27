// Stands in for the TrackIt sign-in service (TrackIt.Core.Security): a plain stand-in that signs any component in.
using System;
using TrackIt.Core.Credential;

namespace TrackIt.Core.Security
{
    public static class SecurityFactory
    {
        public static Security GetInstance()
        {
            return new Security();
        }
    }

    public sealed class Security : IDisposable
    {
        public SecurityCredentials Authenticate(ComponentName name)
        {
            return new SecurityCredentials(name.Name);
        }

        public void Dispose()
        {
        }
    }
}
