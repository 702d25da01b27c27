/*
 * Loads the product license once from the root configuration section that the "License" system
 * locator points to, checks it on every request, and holds per-thread client credentials plus a
 * cached component identity. GetLicense builds the License lazily under a static lock by decoding
 * the section bytes as ASCII and passing the text to LicenseBuilder. OnInit must run before the
 * first GetLicense, because the section lookup needs the locator it sets. The credential map is
 * keyed by the current thread id, so the set, get and remove calls for one request must all happen
 * on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.Licensing;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.Licensing.LicensingImpl
{
    /// <summary>
    /// Customized Licensing Implementation
    /// <para>Date: MAR-31-2004</para>
    /// </summary>		
    ///<remarks>
    ///<para><b>Modification History:</b></para>
    ///<para></para>
    ///<list type="table">
    ///	<listheader>
    ///		<term>Version</term>
    ///		<description>Description</description>
    ///	</listheader>
    ///	<item>
    ///		<term>1.0</term>
    ///		<description>Initial Revision</description>
    ///	</item>
    ///</list>
    /// </remarks>
    internal sealed class LicensingImpl : Licensing
    {
        #region impl member variables
        /// <summary>
        /// Null until the first successful build. After that, every later GetLicense call reuses
        /// it, and nothing in this class resets it, not even OnReinit.
        /// </summary>
        private License _license;
        /// <summary>
        /// Set by OnInit and passed to GetRootSection, so it is null if GetLicense runs before
        /// initialization.
        /// </summary>
        private ConfigurationLocator _locator;
        private bool _isInitialized;

        /// <summary>
        /// Holds one entry per thread id. It is read and written only inside ContextMapLock, so a
        /// second set from the same thread replaces the first.
        /// </summary>
        private Dictionary<int, SecurityCredentials> ThreadingContextMap = new Dictionary<int, SecurityCredentials>();
        /// <summary>
        /// This lock is static, so license builds are serialized across all instances, even though
        /// _license belongs to each instance.
        /// </summary>
        private static object _licenseReaderLock = new object();
	    private InstanceCreationStrategyType _creationStrategyType;
        private AbstractLicensingObserver _observer;
        private object ContextMapLock = new object();

	    /// <summary>
	    /// Filled by GetComponentCredentials on first use and returned as is after that.
	    /// </summary>
	    private SecurityCredentials _generatedComponentCredentials;
        #endregion

        #region Public Delegator Methods

        /// <summary>
		/// <para>Parameters: N/A</para>
		/// <para>Returns: License object</para>
        /// <exception cref="LicensingException">Thrown if the license is missing, expired or invalid.</exception>
		/// </summary>		
        public override License GetLicense()
        {
            // Unlocked fast path. The second null check inside the lock lets only the first of
            // several waiting threads build the license; the rest find it already set.
            if ( null == _license)
            {
                lock (_licenseReaderLock)
                {
                    if (_license == null)
                    {
                        ConfigurationSection section;
                        try
                        {
                            section = GetLicenseConfigurationSection();
                        }
                        catch (ConfigurationException ce)
                        {
                            // Only the expired-license configuration error is turned into
                            // LicenseIsExpired. Any other ConfigurationException is logged and
                            // rethrown unchanged.
                            if (ce.ErrorCode.Code == ConfigurationErrorCode.ExpiredLicense.Code)
                            {
                                Log.Debug("COMError returned to GetLicenseConfigurationSection() indicates license is expired.");
                                throw new LicensingException(LicensingErrorCode.LicenseIsExpired);
                            }
                            else
                            {
                                Log.Error(ce, "ConfigurationException returned from GetLicenseConfigurationSection.");
                                throw;
                            }
                        }

                        if (null == section)
                        {
                            Log.Error("License Root Configuration Section is null");
                            throw new LicensingException(LicensingErrorCode.ConfigurationDataMissing);
                        }
                        // With ASCIIEncoding, each byte above 0x7F in the section content decodes
                        // to '?' before the builder sees the text.
                        ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                        string licString = asciiEncoding.GetString(section.ConfigurationData.Content);
                        LicenseBuilder builder = new LicenseBuilder();
                        _license = builder.BuildLicense(licString);
                        
                        // A demo license must carry an expiry date. _license is assigned just
                        // above, so this check runs only on the call that builds the license.
                        if (_license.ProductType == ProductType.Demo)
                        {
                            Log.Debug("Demo license found.  Verifying the license has an expiration date.");
                            if (!_license.ValidToDateDefined)
                            {
                                Log.Error("No ValidToDate was defined in the license.  This is not allowed for a demo install.");
                                throw new LicensingException(LicensingErrorCode.NoExpirationDateInDemoLicenseFile);
                            }

                            Log.Debug("This demo install has a license with an expiration date: " + _license.ValidToDate.ToString());
                        }
                    }
                }
            }
            else
            {
                Log.Debug("License already created.  Not creating new license object.");
            }

            // Runs on every call, cached or not. An invalid license with ValidToDate earlier than
            // the local clock reports LicenseIsExpired; any other invalid license reports
            // InvalidLicense. For example, ValidToDate of yesterday gives LicenseIsExpired, while
            // a date next year with IsValid false gives InvalidLicense.
            if (!_license.IsValid)
            {
                Log.Debug("License is not valid.");
                // license is not valid.  Determine if it is to be expired
                if (_license.ValidToDate < DateTime.Now)
                {
                    Log.Debug("License is expired because License.ValidToDate < Now ({0} < {1}", _license.ValidToDate, DateTime.Now);
                    throw new LicensingException(LicensingErrorCode.LicenseIsExpired, _license.CompanyName, _license.ValidToDate, _license.SerialNumber);
                }

                // license is invalid for some reason
                Log.Debug("Throwing license is invalid exception.");
                throw new LicensingException(LicensingErrorCode.InvalidLicense, _license.CompanyName, _license.ValidToDate, _license.SerialNumber);
            }

            return _license;
		}

        private ConfigurationSection GetLicenseConfigurationSection()
        {
            ConfigurationSection section = null;

            // The configuration instance is disposed as soon as the section is fetched, and only
            // the section is returned.
            using (TrackIt.Core.Configuration.Configuration cm = ConfigurationFactory.GetInstance())
            {
                section = cm.GetRootSection(_locator);
            }

            return section;
        }
        #endregion

        #region Implementation

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: N/A</para>
        /// </summary>		
        public override void OnInit(object initData)
        {
            // Repeated OnInit calls do nothing. OnReinit clears the flag to force the locator to
            // be fetched again.
            if (_isInitialized)
            {
                return;
            }

            _locator = ConfigurationLocatorFactory.GetSystemConfigurationLocator("License");
            _isInitialized = true;
        }

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: N/A</para>
        /// </summary>		
        public override void OnRegister()
        {
        }

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: N/A</para>
        /// </summary>		
        public override void OnDispose()
        {
        }

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: N/A</para>
        /// </summary>		
        public override void OnRelease()
        {
        }

        /// <summary>
        /// Set by the local wrapper after it obtains this instance. LicensingSecure.Dispose reads
        /// it to decide whether to dispose this instance.
        /// </summary>
        public InstanceCreationStrategyType CreationStrategyType
        {
            get { return _creationStrategyType; }
            internal set { _creationStrategyType = value; }
        }

        /// <summary>
        /// <para>Parameters: N/A</para>
        /// <para>Returns: N/A</para>
        /// </summary>		
        public override void OnReinit(object initData)
        {
            Log.InfoForce(Licensing.ServiceLoggingCategory, "Reinitializing Licensing Service...");
            // Clearing the flag first is what lets OnInit get past its guard.
            _isInitialized = false;
            OnInit(initData);
        }

        public override AbstractLicensingObserver Observer
        {
            get { return _observer; }
            set { _observer = value; }
        }

        /// <summary>
        /// The host is always "N/A" and the port is always -1, and both setters ignore the value
        /// given.
        /// </summary>
        public override string Host
        {
            get { return "N/A"; }
            set { }
        }

        public override int Port
        {
            get { return -1; }
            set { }
        }

        #endregion

        #region private methods 

        internal SecurityCredentials GetComponentCredentials()
        {
            // Returns the cached identity if there is one. Otherwise it authenticates the name
            // from CreateComponentName through a Security instance that is disposed right after.
            if (_generatedComponentCredentials != null)
            {
                return _generatedComponentCredentials;
            }

            ComponentName name = CreateComponentName();
            using (TrackIt.Core.Security.Security security = TrackIt.Core.Security.SecurityFactory.GetInstance())
            {
                _generatedComponentCredentials = security.Authenticate(name);
            }

            return _generatedComponentCredentials;
        }

        internal SecurityCredentials GetClientCredentialsFromContext()
        {
            SecurityCredentials credentials;

            lock (ContextMapLock)
            {
                int id = SystemUtility.CurrentThreadId;

                // Throws CredentialsNotInContextException when the current thread has no entry,
                // for example when called outside LicensingSecure.GetLicense.
                if (ThreadingContextMap.ContainsKey(id))
                {
                    credentials = ThreadingContextMap[id];
                }
                else
                {
                    throw new CredentialsNotInContextException(CredentialsErrorCode.NoCredentialsInContext);
                }
            }

            return credentials;
        }

        internal void SetClientCredentialsInContext(SecurityCredentials credentials)
        {
            lock (ContextMapLock)
            {
                int id = SystemUtility.CurrentThreadId;

                // Any earlier entry for this thread is replaced, so only the latest credentials
                // are visible.
                if (ThreadingContextMap.ContainsKey(id))
                {
                    ThreadingContextMap.Remove(id);
                }
                ThreadingContextMap[id] = credentials;
            }
        }

        internal void RemoveClientCredentialsFromContext()
        {
            lock (ContextMapLock)
            {
                int id = SystemUtility.CurrentThreadId;

                // Does nothing when the thread has no entry, so it can run in a finally block even
                // if setting the credentials never happened.
                if (ThreadingContextMap.ContainsKey(id))
                {
                    ThreadingContextMap.Remove(id);
                }
            }
        }

        private ComponentName CreateComponentName()
        {
            // The password is derived from the fixed component name "Licensing" through
            // ComponentEncryption.
            string name = "Licensing";
            string password = ComponentEncryption.CreateComponentPassword(name);
            return new ComponentName(name, password);
        }

        /// <summary>
        /// Always returns null; this class provides no instance information.
        /// </summary>
        public override InstanceInformation GetInstanceInformation()
        {
            return null;
        }
        #endregion // private methods

        #region IDisposable Members

        /// <summary>
        /// Releases nothing; the cached license and credential map stay with the object.
        /// </summary>
        public override void Dispose()
        {
        }
        #endregion
    }
}
