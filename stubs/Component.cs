// Stands in for the TrackIt component framework (TrackIt.Framework.Component).
using System;
using System.Collections.Generic;
using TrackIt.Core.Configuration;

namespace TrackIt.Framework.Component
{
    public static class RampComponentConfiguration
    {
        /// <summary>
        /// The ComponentFramework section of the configuration store.
        /// </summary>
        public static ConfigurationSection GetComponentFrameworkConfigurationSection()
        {
            using (Configuration cm = ConfigurationFactory.GetInstance())
            {
                return cm.GetRootSection(ConfigurationLocatorFactory.GetSystemConfigurationLocator("ComponentFramework"));
            }
        }
    }

    /// <summary>
    /// Gives a service's implementation instance for a class name.
    /// </summary>
    public interface IInstanceCreationStrategy
    {
        object GetInstance(string className);
    }

    /// <summary>
    /// Creates a new instance at each call.
    /// </summary>
    public sealed class AlwaysCreateInstanceCreationStrategy : IInstanceCreationStrategy
    {
        public object GetInstance(string className)
        {
            return Activator.CreateInstance(Type.GetType(className, true));
        }
    }

    /// <summary>
    /// Creates one instance for each class name and keeps it.
    /// </summary>
    public sealed class SingletonInstanceCreationStrategy : IInstanceCreationStrategy
    {
        private readonly Dictionary<string, object> _instances = new Dictionary<string, object>();

        public object GetInstance(string className)
        {
            lock (_instances)
            {
                object instance;
                if (!_instances.TryGetValue(className, out instance))
                {
                    instance = Activator.CreateInstance(Type.GetType(className, true));
                    _instances[className] = instance;
                }
                return instance;
            }
        }
    }

    public enum ComponentInstanceType
    {
        NotDefined
    }

    /// <summary>
    /// Describes a running service instance.
    /// </summary>
    public sealed class InstanceInformation
    {
        public InstanceInformation(string wrapperClassName, string componentName, string componentType, string timestamp, string host,
            string port, string protocol, string implementationClassName, string instanceType, string assemblyVersion)
        {
            WrapperClassName = wrapperClassName;
            ComponentName = componentName;
            ComponentType = componentType;
            Timestamp = timestamp;
            Host = host;
            Port = port;
            Protocol = protocol;
            ImplementationClassName = implementationClassName;
            InstanceType = instanceType;
            AssemblyVersion = assemblyVersion;
        }

        public string WrapperClassName { get; private set; }
        public string ComponentName { get; private set; }
        public string ComponentType { get; private set; }
        public string Timestamp { get; private set; }
        public string Host { get; private set; }
        public string Port { get; private set; }
        public string Protocol { get; private set; }
        public string ImplementationClassName { get; private set; }
        public string InstanceType { get; private set; }
        public string AssemblyVersion { get; private set; }
    }
}
