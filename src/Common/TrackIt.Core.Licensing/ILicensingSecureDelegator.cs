using TrackIt.Core.Credential;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The service's calls as the interceptor passes them on, with the client's credentials.
    /// </summary>
    public interface ILicensingSecureDelegator
    {
        /// <summary>
        /// The credentials are the ones the interceptor kept from OnInit, so OnInit must come
        /// first.
        /// </summary>
        License GetLicense(SecurityCredentials credentials);

        InstanceInformation GetInstanceInformation();

        void OnInit(object initData);

        void OnReinit(object initData);

        void OnRegister();

        void OnDispose();

        void OnRelease();
    }
}
