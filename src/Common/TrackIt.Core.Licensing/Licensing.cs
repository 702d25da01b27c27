/*
 * Declares the licensing service's contract: the license, instance information, observer, host and
 * port, and the lifecycle calls OnInit, OnReinit, OnRegister, OnRelease, OnDispose and Dispose,
 * which LicensingLocal implements and the example host calls in that order.
 */
using System;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The licensing service: gives the installed license.
    /// </summary>
    public abstract class Licensing : IDisposable
    {
        public const string ServiceLoggingCategory = "Licensing";

        /// <summary>
        /// The Licensing component's configuration, read from the configuration store.
        /// </summary>
        public static LicensingConfigurationManager ConfigurationManager
        {
            // A new manager on each access; it keeps nothing, so each DeploymentSpec read opens
            // the configuration store again.
            get { return new LicensingConfigurationManager(); }
        }

        public abstract AbstractLicensingObserver Observer { get; set; }

        public abstract string Host { get; set; }

        public abstract int Port { get; set; }

        public abstract License GetLicense();

        public abstract InstanceInformation GetInstanceInformation();

        public abstract void OnInit(object initData);

        public abstract void OnReinit(object initData);

        public abstract void OnRegister();

        public abstract void OnDispose();

        public abstract void OnRelease();

        public abstract void Dispose();
    }
}
