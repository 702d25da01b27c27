using System;
using System.Threading;

using TrackIt.Framework.Component;
using TrackIt.Utility.Common;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common.Logging;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;

namespace TrackIt.Core.Licensing.LicensingImpl
{
    /// <summary>
    /// <para>Date: MAR-31-2004</para>
    /// </summary>
    /// <remarks>
    /// <para><b>Modification History:</b></para>
    /// <para></para>
    /// <list type="table">
    ///	<listheader><term>Version</term><description>Description</description></listheader>
    /// <item><term>1.0</term><description>Initial Revision</description></item>
    /// </list>
    /// </remarks>
    public sealed class LicensingLocal : Licensing
    {
        /// <summary>
        /// Static and shared by every LicensingLocal. It is assigned once, under ObjectLock, when
        /// the creation strategy is first set up.
        /// </summary>
        private static string ImplementationClassName;
        /// <summary>
        /// Built lazily and shared by all instances, so the values from the first caller are kept.
        /// </summary>
        private static InstanceInformation InstanceInfo;
        private static IInstanceCreationStrategy CreationStrategy;
        private static bool IsCreationStrategyInitialized;
        /// <summary>
        /// A single lock guards strategy setup, reinit, register, dispose and release across all
        /// instances.
        /// </summary>
        private static object ObjectLock = new object();

        private bool _disposed;
        private SecurityCredentials _credentials;
        private LicensingInterceptor _interceptor;
        private AbstractLicensingObserver _observer;
        private string _implementationAssemblyVersion;
        /// <summary>
        /// Static. After one dispose failure is logged, later failures from any instance stay
        /// silent until a dispose succeeds.
        /// </summary>
        private static bool _logOnDisposeError = true;
        private static bool _logOnReleaseError = true;

        #region SERVICE OBSERVER METHODS

        public override AbstractLicensingObserver Observer
        {
            get { return _observer; }
            set { _observer = value; }
        }

        #endregion

        #region host and port properties

        public override string Host
        {
            get { return System.Environment.MachineName; }
            set { }
        }

        public override int Port
        {
            get { return -1; }
            set { }
        }


        #endregion

        public override InstanceInformation GetInstanceInformation()
        {
            if (null == InstanceInfo)
            {
                InstanceInfo = new InstanceInformation(
                        "N/A" // wrapper className
                    , "Licensing"
                    , "Component"
                    , "N/A" // timestamp
                    , "localhost"
                    , "N/A" // port
                    , "N/A" // protocol
                    , ImplementationClassName
                    , ComponentInstanceType.NotDefined.ToString()
                    , ImplementationAssemblyVersion);
            }
            return InstanceInfo;
        }

        private string ImplementationAssemblyVersion
        {
            get
            {
                if (null == _implementationAssemblyVersion)
                {
                    _implementationAssemblyVersion = SystemUtility.GetAssemblyVersionAsString(this);
                }
                return _implementationAssemblyVersion;
            }
        }
        
        public LicensingLocal()
		{
		}

		/// <summary>
		/// Runs OnDispose from the finalizer thread when Dispose was never called.
		/// </summary>
		~LicensingLocal()
		{
			Dispose(false);
		}

    #region Licensing Delegators

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: License object</para>
        /// <exception cref="LicensingException">Thrown if any exceptions occurred while getting the license.</exception>
        /// </summary>		
        public override License GetLicense()
        {
            License license;
            // If the interceptor throws, PostGetLicense and TraceOut are skipped. A BaseException
            // passes through as is, and anything else is wrapped in a LicensingException.
            try
            {
                // start trace
                Stopwatch sw = Log.TraceIn(Licensing.ServiceLoggingCategory);

                // calling observer before to collect data
                if ( null != Observer)
                {
                    Observer.PreGetLicense();
                }

                // calling interceptor's method
                license = _interceptor.GetLicense();

                // calling observer after to collect data
                if ( null != Observer)
                {
                    Observer.PostGetLicense();
                }

                // end trace
                Log.TraceOut(Licensing.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                // re-throw base class exceptions
                throw;
            }
            catch (Exception ex)
            {
                // convert all other exceptions into licensing exceptions
                throw new LicensingException(ex);
            }
            return license;
        }
		
        #endregion

        #region IDisposable Members

        /// <summary>
        /// SuppressFinalize stops the finalizer from running once disposal has happened here.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposeManagedResources)
        {
            // OnDispose catches its own exceptions, so the flag is set even when the interceptor
            // fails.
            if ( !this._disposed)
            {
                this.OnDispose();
                this._disposed = true;
            }
        }


        #endregion

        #region IService Methods

        /// <summary>
        /// <para>Parameters: initData: security credentials</para>
        /// <para>Returns: N/A</para>
        /// <exception cref="LicensingException">Thrown if any exceptions occurred while initializing the component.</exception>
        /// </summary>		
        public override void OnInit(object initData)
        {
            // initData must be SecurityCredentials or null. Any other type throws
            // InvalidCastException here, outside the try, so that exception is not wrapped.
            _credentials = (SecurityCredentials)initData;
            try
            {
                this.InitializeInterceptorInstance();
            }
            catch (BaseException)
            {
                // re-throw base class exceptions
                throw;
            }
            catch (Exception ex)
            {
                // convert other exceptions into wrapper exceptions
                throw new LicensingException(ex, ErrorCode.ComponentInitializationError, "LicensingLocal");
            } 
        }

        public override void OnReinit(object initData)
        {

            // Only a singleton implementation is reinitialized. For other strategies, or before
            // the first OnInit, nothing happens.
            if (IsCreationStrategyInitialized)
            {
                if (CreationStrategy is SingletonInstanceCreationStrategy)
                {
                    // singleton instance
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(ObjectLock, ref lockTaken);
                        LicensingImpl impl = (LicensingImpl)CreationStrategy.GetInstance(ImplementationClassName);
                        impl.OnReinit(this._credentials);
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(ObjectLock);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the implementation is obtained first, then the interceptor is
        /// initialized, and only then is SecureDelegator assigned. As a result the delegator is not
        /// yet set while the interceptor's OnInit runs.
        /// </summary>
        private void InitializeInterceptorInstance()
        {
            //
            // get service's impl class from the creation strategy
            //
            LicensingImpl impl = this.GetImplementationInstance();

            //
            // create new local instance of a wrapper class that contains delegator methods for the service.
            //
            ILicensingSecureDelegator secure = new LicensingSecure(impl);

            //
            // create new interceptor instance that will wrap the implementation instance
            //
            this._interceptor = InterceptorHelper.GetInterceptorInstance();

            // call interceptor's overriden method
            this._interceptor.OnInit(this._credentials);

            // assign reference to the secure delegator
            this._interceptor.SecureDelegator = secure;
        }

        /// <summary>
        /// The strategy and implementation class name are read from configuration once per process.
        /// A singleton is created and initialized under the lock during that setup. Later calls
        /// fetch it from the strategy without calling OnInit again, while AlwaysCreate instances
        /// are initialized on every call.
        /// </summary>
        private LicensingImpl GetImplementationInstance()
        {
            LicensingImpl instance = null;
            InstanceCreationStrategyType strategyType = InstanceCreationStrategyType.NotDefined;

            if (!IsCreationStrategyInitialized)
            {
                // double-checking the strategy instance to prevent it be (re)initialized by other thread(s)
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(ObjectLock, ref lockTaken);
                    if (!IsCreationStrategyInitialized)
                    {
                        // get implementation class and creation strategy from configuration manager
                        ImplementationClassName = Licensing.ConfigurationManager.DeploymentSpec.ImplementationClass;
                        strategyType = Licensing.ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;

                        // create the instance creation startegy based on the configuration
                        ConfigurationSection cs = RampComponentConfiguration.GetComponentFrameworkConfigurationSection();
                        // The parameter name is the enum name plus "InstanceCreationStrategy". For
                        // example, NonSingleton looks up "NonSingletonInstanceCreationStrategy",
                        // whose Class attribute holds the type name.
                        string factoryClassName = cs.GetParameter(Enum.GetName(typeof(InstanceCreationStrategyType), strategyType) + "InstanceCreationStrategy").GetAttribute("Class").Value;
                        // An unknown type name yields null here. CreateInstance then throws
                        // ArgumentNullException, which OnInit wraps as
                        // ComponentInitializationError.
                        Type factoryClass = Type.GetType(factoryClassName);
                        CreationStrategy = (IInstanceCreationStrategy)Activator.CreateInstance(factoryClass);

                        Log.Debug(ServiceLoggingCategory, "Using " + CreationStrategy + " to obtain instance of LicensingImpl");
                    }

                    // after double checking, if still null, then get out of here
                    if (null == CreationStrategy)
                    {
                        throw new LicensingException(ErrorCode.ComponentInitializationError, "Licensing Strategy");
                    }

                    // if singleton, then create one instance
                    if (CreationStrategy is SingletonInstanceCreationStrategy)
                    {
                        // singleton
                        instance = (LicensingImpl)CreationStrategy.GetInstance(ImplementationClassName);
                        // The singleton is initialized only once, with the credentials of the
                        // first caller.
                        instance.OnInit(this._credentials);
                    }
                    // This is reached only after setup succeeds. If anything above throws, the
                    // next call retries the whole setup.
                    IsCreationStrategyInitialized = true;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(ObjectLock);
                    }
                }
            }
            

            // instance is non-null here only on the call that just set up a singleton.
            if (null == instance)
            {
                instance = (LicensingImpl)CreationStrategy.GetInstance(ImplementationClassName);

                // call enabled method
                if (CreationStrategy is AlwaysCreateInstanceCreationStrategy)
                {
                    // always create instance. OnInit needed because singleton is done when creating strategy
                    // initialization
                    instance.OnInit(this._credentials);
                }
            }

            instance.CreationStrategyType = strategyType;
            return instance;
        }

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: N/A</para>
        /// <exception cref="LicensingException">Thrown if any exceptions occurred while registering the component.</exception>
        /// </summary>		
        public override void OnRegister()
        {        
            try
            {
                // enter lock when delegating to finalizer to prevent the object from being finalized
                // while wrapper object is still being used
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(ObjectLock, ref lockTaken);

                    // call interceptor's method
                    this._interceptor.OnRegister();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(ObjectLock);
                    }
                }
            }
            catch (BaseException)
            {
                // re-throw base class exceptions
                throw;
            }
            catch (Exception ex)
            {
                // convert other exceptions into wrapper exceptions
                throw new LicensingException(ex);
            } 
        }

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: N/A</para>
        /// </summary>		
        public override void OnDispose()
        {
            try
            {
                // enter lock when delegating to finalizer to prevent the object from being finalized
                // while wrapper object is still being used
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(ObjectLock, ref lockTaken);

                    // call interceptor's overriden method
					if (null != _interceptor)
					{
                        this._interceptor.OnDispose();
					}
                    // A clean dispose re-arms the one-time warning below.
                    _logOnDisposeError = true;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(ObjectLock);
                    }
                }
            }
			catch (Exception ex)
			{
			    if (_logOnDisposeError)
			    {
                    Log.Warn(Licensing.ServiceLoggingCategory, "Problems disposing Local Wrapper. Details: " + ex.Message);
                    _logOnDisposeError = false;
			    }
			}
			finally
			{
				//
				// clear out references 
				//
				this._interceptor = null;
				// References are cleared even on failure, so a second OnDispose skips the
				// interceptor call.
				this.Observer = null;
			}
        }

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: N/A</para>
        /// </summary>		
        public override void OnRelease()
        {
            // Failures are logged at most once and then swallowed. Unlike OnDispose, the
            // references are kept.
            try
            {
                // enter lock when delegating to finalizer to prevent the object from being finalized
                // while wrapper object is still being used
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(ObjectLock, ref lockTaken);

                    // call interceptor's method
					if (null != _interceptor)
					{
						this._interceptor.OnRelease();
					}
                    _logOnReleaseError = true;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(ObjectLock);
                    }
                }
            }
			catch (Exception ex)
			{
                if (_logOnReleaseError)
                {
                    Log.Warn(Licensing.ServiceLoggingCategory, "Problems releasing Local Wrapper. Details: " + ex.Message);
                    _logOnReleaseError = false;
                }
			}
        }
        #endregion
    }
}
