// Example host: does the TrackIt component framework's part, creating LicensingLocal and calling it.
using System;
using TrackIt.Core.Credential;
using TrackIt.Core.Licensing;
using TrackIt.Core.Licensing.LicensingImpl;
using TrackIt.Framework.Component;

namespace TrackIt.Examples.LicensingHost
{
    internal static class Program
    {
        private sealed class ConsoleObserver : AbstractLicensingObserver
        {
            public override void PreGetLicense()
            {
                Console.WriteLine("Observer: before GetLicense");
            }

            public override void PostGetLicense()
            {
                Console.WriteLine("Observer: after GetLicense");
            }
        }

        private static int Main()
        {
            LicensingLocal licensing = new LicensingLocal();
            // Set before OnInit, so its lines bracket the GetLicense call below.
            licensing.Observer = new ConsoleObserver();
            try
            {
                // OnInit comes first: the interceptor keeps these credentials for the later
                // GetLicense.
                licensing.OnInit(new SecurityCredentials("LicensingHost"));
                licensing.OnRegister();
                Console.WriteLine("Host: " + licensing.Host + ", Port: " + licensing.Port);

                InstanceInformation info = licensing.GetInstanceInformation();
                Console.WriteLine("Component: " + info.ComponentName + " (" + info.ComponentType + "), implementation: "
                    + info.ImplementationClassName + ", version: " + info.AssemblyVersion);

                License license = licensing.GetLicense();
                Console.WriteLine("License: " + license.CompanyName + ", serial number " + license.SerialNumber + ", "
                    + license.ProductType + ", valid to " + license.ValidToDate.ToString("yyyy-MM-dd"));
                return 0;
            }
            catch (LicensingException ex)
            {
                Console.WriteLine("LicensingException " + ex.ErrorCode + ": " + ex.Message);
                // Exit code 1 for a licensing refusal; other exceptions are not caught and leave
                // after the finally block.
                return 1;
            }
            finally
            {
                // Runs on success and on refusal, OnRelease before Dispose.
                licensing.OnRelease();
                licensing.Dispose();
            }
        }
    }
}
