using System;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.Licensing.LicensingImpl
{
    /// <summary>
    /// Resolves the interceptor type from the deployment spec once per process, then builds a new
    /// interceptor on every call.
    /// </summary>
    internal static class InterceptorHelper
    {
        /// <summary>
        /// Null means no interceptor class is configured, so the default LicensingInterceptor is
        /// built instead.
        /// </summary>
        private static Type _interceptorClassReflectedType;
        private static bool _interceptorClassInitialized;
        private static object _interceptorCreationLock = new object();

        public static LicensingInterceptor GetInterceptorInstance()
        {
            LicensingInterceptor interceptor = null;
            // check if interceptor class has not been initialized
            if (!_interceptorClassInitialized)
            {
                // enter critical synch block
                bool lockTaken = false;
                try
                {
                    // Passing lockTaken by ref lets the finally release the lock only if it was
                    // actually acquired.
                    System.Threading.Monitor.Enter(_interceptorCreationLock, ref lockTaken);

                    // double-checking after acquiring the lock
                    if (!_interceptorClassInitialized)
                    {
                        // The flag is set before the lookup, so the configuration is read at most
                        // once, even when the lookup below throws.
                        _interceptorClassInitialized = true;

                        //
                        // get from the Configuration Service interceptor class name
                        //
                        try
                        {
                            //
                            // get interceptor class name from Configuration Manager
                            //
                            string interceptorClassFullName = Licensing.ConfigurationManager.DeploymentSpec.InterceptorClass;

                            //
                            // check if the value is null or empty string
                            //
                            if (ValueUtility.IsNotEmptyOrNullString(interceptorClassFullName))
                            {
                                // Type.GetType returns null for an unknown name instead of
                                // throwing. The name must be assembly-qualified unless the type is
                                // in this assembly or mscorlib.
                                _interceptorClassReflectedType = Type.GetType(interceptorClassFullName);

                                //
                                // check if the type exists
                                //
                                if (_interceptorClassReflectedType == null)
                                {
                                    throw new LicensingException(ErrorCode.ComponentInitializationError, "Service Interceptor type: " + interceptorClassFullName);
                                }
                            }
                        }
                        catch (BaseException)
                        {
                            // simply re-throw curr class exceptions
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // convert all other exceptions into wrapper exceptions
                            throw new LicensingException(ex, ErrorCode.ComponentInitializationError, "Service Interceptor");
                        }
                    }

                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(_interceptorCreationLock);
                    }
                }
            }

            //
            // create the instance
            //
            if (_interceptorClassReflectedType != null)
            {
                // use interceptor classs from Configuration Service 
                interceptor = (LicensingInterceptor)Activator.CreateInstance(_interceptorClassReflectedType);
            }
            else
            {
                // use the default interceptor class
                interceptor = new LicensingInterceptor();
            }

            return interceptor;
        }
    }
}
