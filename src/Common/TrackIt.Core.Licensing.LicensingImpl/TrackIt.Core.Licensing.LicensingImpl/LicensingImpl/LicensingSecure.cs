/*
 * Wraps a LicensingImpl so that each license request carries the caller's credentials. GetLicense
 * stores the credentials in the implementation's per-thread map, calls the implementation, then
 * removes them in a finally block, so the entry never outlives the call, even when it throws.
 * Lifecycle calls are passed on while the reference is set. Dispose drops the reference, after
 * which those calls do nothing.
 */
using System;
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
    internal sealed class LicensingSecure : ILicensingSecureDelegator, IDisposable
    {
        private LicensingImpl impl;

        internal LicensingSecure(LicensingImpl impl)
        {
            this.impl = impl;
        }

        #region ILicensingSecureDelegator Members 
        /// <summary>
		/// <para>Parameters: credentials: valid service client security credentials</para>
		/// <para>Returns: License</para>
        /// <exception cref="LicensingException">Thrown if any exceptions occurred while delegating to the component.</exception>
		/// </summary>		
        public License GetLicense(SecurityCredentials credentials)
        {
            // Removing the entry in finally means a failed request leaves nothing behind for the
            // same thread's next request.
            try
            {
                impl.SetClientCredentialsInContext(credentials);
                return impl.GetLicense();
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        #endregion

        #region IInstanceCreationStrategy Methods

        public TrackIt.Framework.Component.InstanceInformation GetInstanceInformation()
        {
            return impl.GetInstanceInformation();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (null != impl)
            {
                // Only non-singleton implementations are disposed here; a singleton instance is
                // left as it is. In both cases the reference is cleared.
                if (impl.CreationStrategyType == InstanceCreationStrategyType.NonSingleton)
                {
                    impl.OnDispose();
                }
                impl = null;
            }
        }

        #endregion

        #region IService Members

        /// <summary>
        /// Does nothing; the implementation is initialized before it is wrapped.
        /// </summary>
        public void OnInit(object initData)
        {
        }

        public void OnReinit(object initData)
        {
            if (null != impl)
            {
                impl.OnReinit(initData);
            }
        }

        public void OnRegister()
        {
            if (null != impl)
            {
                impl.OnRegister();
            }
        }

        /// <summary>
        /// Same as Dispose, with the same non-singleton rule.
        /// </summary>
        public void OnDispose()
        {
            Dispose();
        }

        public void OnRelease()
        {
            if (null != impl)
            {
                impl.OnRelease();
            }
        }

        #endregion
    }
}
