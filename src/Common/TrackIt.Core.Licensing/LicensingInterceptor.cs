using TrackIt.Core.Credential;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The default interceptor: passes each call on to the secure delegator with the caller's credentials.
    /// A subclass named by the deployment spec's InterceptorClass can intercept the calls.
    /// </summary>
    public class LicensingInterceptor
    {
        /// <summary>
        /// Kept from OnInit and passed on with every GetLicense.
        /// </summary>
        private SecurityCredentials _credentials;
        private ILicensingSecureDelegator _secureDelegator;

        public ILicensingSecureDelegator SecureDelegator
        {
            get { return _secureDelegator; }
            set { _secureDelegator = value; }
        }

        public virtual void OnInit(object initData)
        {
            // The direct cast throws InvalidCastException for init data of any other type; null is
            // kept as null.
            _credentials = (SecurityCredentials)initData;
        }

        public virtual License GetLicense()
        {
            // SecureDelegator must be set before any call but OnInit.
            return _secureDelegator.GetLicense(_credentials);
        }

        public virtual void OnRegister()
        {
            _secureDelegator.OnRegister();
        }

        public virtual void OnRelease()
        {
            _secureDelegator.OnRelease();
        }

        public virtual void OnDispose()
        {
            _secureDelegator.OnDispose();
        }
    }
}
