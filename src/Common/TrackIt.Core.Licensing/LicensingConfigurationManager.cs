/*
 * Reads the Licensing section from the configuration store and turns its parameters into a
 * LicensingDeploymentSpec. The store is opened and disposed inside DeploymentSpec on every read. A
 * missing section is refused as ConfigurationDataMissing.
 */
using System;
using TrackIt.Core.Configuration;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// Reads the Licensing component's deployment spec from the configuration store's "Licensing" section.
    /// </summary>
    public sealed class LicensingConfigurationManager
    {
        public LicensingDeploymentSpec DeploymentSpec
        {
            get
            {
                ConfigurationSection section;
                using (TrackIt.Core.Configuration.Configuration cm = ConfigurationFactory.GetInstance())
                {
                    section = cm.GetRootSection(ConfigurationLocatorFactory.GetSystemConfigurationLocator("Licensing"));
                }

                if (null == section)
                {
                    // "Licensing" fills the "Section: {0}." details of the error code.
                    throw new LicensingException(LicensingErrorCode.ConfigurationDataMissing, "Licensing");
                }
                return new LicensingDeploymentSpec(section);
            }
        }
    }

    /// <summary>
    /// The implementation class, its creation strategy and the optional interceptor class.
    /// </summary>
    public sealed class LicensingDeploymentSpec
    {
        internal LicensingDeploymentSpec(ConfigurationSection section)
        {
            ImplementationClass = GetValue(section, "ImplementationClass");
            // Enum.Parse is case-sensitive, and throws unwrapped when the parameter is missing
            // (null) or names no member.
            InstanceCreationStrategy = (InstanceCreationStrategyType)Enum.Parse(typeof(InstanceCreationStrategyType), GetValue(section, "InstanceCreationStrategy"));
            // May be an empty string when the parameter is present with an empty value; only a
            // missing parameter gives null.
            InterceptorClass = GetValue(section, "InterceptorClass");
        }

        public string ImplementationClass { get; private set; }

        public InstanceCreationStrategyType InstanceCreationStrategy { get; private set; }

        public string InterceptorClass { get; private set; }

        private static string GetValue(ConfigurationSection section, string name)
        {
            ConfigurationParameter parameter = section.GetParameter(name);
            // A missing parameter gives null.
            return null == parameter ? null : parameter.GetAttribute("Value").Value;
        }
    }
}
