// Stands in for the TrackIt configuration service (TrackIt.Core.Configuration): a store read from one XML file.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Opens the store: the file that TRACKIT_CONFIG names, else TrackIt.config in the program's folder.
    /// </summary>
    public static class ConfigurationFactory
    {
        public static Configuration GetInstance()
        {
            string path = Environment.GetEnvironmentVariable("TRACKIT_CONFIG");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "TrackIt.config");
            }
            return new Configuration(XDocument.Load(path));
        }
    }

    public sealed class Configuration : IDisposable
    {
        private XDocument _document;

        internal Configuration(XDocument document)
        {
            _document = document;
        }

        /// <summary>
        /// The section that the locator names, or null when the store has none.
        /// </summary>
        public ConfigurationSection GetRootSection(ConfigurationLocator locator)
        {
            XElement element = _document.Root.Elements("Section").FirstOrDefault(e => (string)e.Attribute("Name") == locator.Name);
            return null == element ? null : new ConfigurationSection(element);
        }

        public void Dispose()
        {
            _document = null;
        }
    }

    public static class ConfigurationLocatorFactory
    {
        public static ConfigurationLocator GetSystemConfigurationLocator(string name)
        {
            return new ConfigurationLocator(name);
        }
    }

    public sealed class ConfigurationLocator
    {
        internal ConfigurationLocator(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class ConfigurationSection
    {
        private readonly XElement _element;

        internal ConfigurationSection(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// The section's text, as ASCII bytes.
        /// </summary>
        public ConfigurationData ConfigurationData
        {
            get { return new ConfigurationData(Encoding.ASCII.GetBytes(_element.Value)); }
        }

        /// <summary>
        /// The parameter of that name, or null when the section has none.
        /// </summary>
        public ConfigurationParameter GetParameter(string name)
        {
            XElement element = _element.Elements("Parameter").FirstOrDefault(e => (string)e.Attribute("Name") == name);
            return null == element ? null : new ConfigurationParameter(element);
        }
    }

    public sealed class ConfigurationData
    {
        internal ConfigurationData(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; private set; }
    }

    public sealed class ConfigurationParameter
    {
        private readonly XElement _element;

        internal ConfigurationParameter(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// The attribute of that name, or null when the parameter has none.
        /// </summary>
        public XAttribute GetAttribute(string name)
        {
            return _element.Attribute(name);
        }
    }

    public sealed class ConfigurationErrorCode : ErrorCode
    {
        public static readonly ConfigurationErrorCode ExpiredLicense = new ConfigurationErrorCode(3001, "ExpiredLicense", "The configuration service's license is expired.");

        private ConfigurationErrorCode(int code, string name, string message)
            : base(code, name, message, null)
        {
        }
    }

    public sealed class ConfigurationException : BaseException
    {
        public ConfigurationException(ErrorCode errorCode, params object[] args)
            : base(errorCode, args)
        {
        }
    }
}
