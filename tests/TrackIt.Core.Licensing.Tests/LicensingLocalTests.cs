/*
 * Runs LicensingLocal against a TrackIt.config that each case writes with Configure into its own
 * temporary folder, with TRACKIT_CONFIG pointing at it. The cases check license refusals, the
 * creation strategy, interceptor loading, the order of lifecycle calls, logging of release and
 * dispose problems, the observer and the instance information. The constructor resets the private
 * static fields where LicensingLocal and InterceptorHelper keep what they read, so no case sees an
 * earlier case's configuration. RecordingInterceptor, FailingInterceptor and CountingObserver are
 * named in the written file or set on the instance, to watch or break the calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using TrackIt.Core.Credential;
using TrackIt.Core.Licensing.LicensingImpl;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using Xunit;

namespace TrackIt.Core.Licensing.Tests
{
    /// <summary>
    /// Drives LicensingLocal as the example host does, each case on its own configuration file named by TRACKIT_CONFIG.
    /// </summary>
    public sealed class LicensingLocalTests : IDisposable
    {
        /// <summary>
        /// Assembly-qualified, so Type.GetType can load it from its assembly;
        /// GetInstanceInformation is expected to report it unchanged.
        /// </summary>
        private const string ImplementationClass = "TrackIt.Core.Licensing.LicensingImpl.LicensingImpl, TrackIt.Core.Licensing.LicensingImpl";
        /// <summary>
        /// Every field parses; only the past ValidToDate can refuse it.
        /// </summary>
        private const string ExpiredLicense = "CompanyName=Test Company\nSerialNumber=TC-42\nProductType=Full\nValidToDate=2020-06-30";

        /// <summary>
        /// xUnit builds a new instance for each case, so each case gets a fresh folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public LicensingLocalTests()
        {
            // each case starts as a new process would: LicensingLocal and InterceptorHelper keep what they read first
            Type helper = typeof(LicensingLocal).Assembly.GetType("TrackIt.Core.Licensing.LicensingImpl.InterceptorHelper");
            // The names must match the fields exactly: GetField returns null for a missing one,
            // and SetStatic then throws NullReferenceException.
            SetStatic(typeof(LicensingLocal), "IsCreationStrategyInitialized", false);
            SetStatic(typeof(LicensingLocal), "CreationStrategy", null);
            SetStatic(typeof(LicensingLocal), "InstanceInfo", null);
            // Set back to true so that an earlier case cannot silence the problem that the logging
            // case expects once.
            SetStatic(typeof(LicensingLocal), "_logOnReleaseError", true);
            SetStatic(typeof(LicensingLocal), "_logOnDisposeError", true);
            SetStatic(helper, "_interceptorClassInitialized", false);
            SetStatic(helper, "_interceptorClassReflectedType", null);
            // Calls is static and shared by every case.
            RecordingInterceptor.Calls.Clear();
        }

        public void Dispose()
        {
            // The variable is process-wide; left set, it would point later code at a deleted file.
            Environment.SetEnvironmentVariable("TRACKIT_CONFIG", null);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void GetLicense_ExpiredLicense_IsRefusedNamingCompanyDateAndSerial()
        {
            Configure("NonSingleton", "", ExpiredLicense);

            // Start runs only OnInit; the refusal is expected from GetLicense.
            LicensingException ex = Assert.Throws<LicensingException>(() => Start().GetLicense());

            Assert.Same(LicensingErrorCode.LicenseIsExpired, ex.ErrorCode);
            // LicenseDetails fills company, date and serial into the message, so all three texts
            // must appear, the date through its yyyy-MM-dd format.
            Assert.Contains("Test Company", ex.Message);
            Assert.Contains("2020-06-30", ex.Message);
            Assert.Contains("TC-42", ex.Message);
        }

        [Theory]
        [InlineData("CompanyName=Test Company\nSerialNumber=TC-42\nProductType=Demo", "NoExpirationDateInDemoLicenseFile")]
        [InlineData("CompanyName=Test Company\nProductType=Full\nValidToDate=2999-12-31", "InvalidLicense")]
        [InlineData("CompanyName=Test Company\nSerialNumber=TC-42\nProductType=Full\nValidToDate=30.06.2020", "InvalidLicense")]
        [InlineData(null, "ConfigurationDataMissing")]
        public void GetLicense_RefusesWhatTheLicenseTextCallsFor(string license, string expectedErrorCode)
        {
            // The cases are: a Demo license with no ValidToDate; a missing SerialNumber with a far
            // date, so only the serial can fail it; a date not in yyyy-MM-dd, which ParseExact
            // rejects and LicenseBuilder turns into InvalidLicense; and null, for which Configure
            // writes no License section.
            Configure("NonSingleton", "", license);

            LicensingException ex = Assert.Throws<LicensingException>(() => Start().GetLicense());

            // Compared by Name, since InlineData gives the expected codes as strings.
            Assert.Equal(expectedErrorCode, ex.ErrorCode.Name);
        }

        [Theory]
        [InlineData("Singleton", "LicenseIsExpired")]
        [InlineData("NonSingleton", "ConfigurationDataMissing")]
        public void Deployment_CreationStrategy_DecidesWhetherTheLicenseIsReadAgain(string strategy, string secondErrorCode)
        {
            Configure(strategy, "", ExpiredLicense);
            Assert.Throws<LicensingException>(() => Start().GetLicense());

            // the License section is gone: only a new LicensingImpl notices
            Configure(strategy, "", null);
            // CreationStrategy is not reset between the two Starts. With Singleton,
            // SingletonInstanceCreationStrategy's dictionary hands back the same implementation,
            // which is expected to report the expired license again. With NonSingleton, a new one
            // finds no License section.
            LicensingException ex = Assert.Throws<LicensingException>(() => Start().GetLicense());

            Assert.Equal(secondErrorCode, ex.ErrorCode.Name);
        }

        [Fact]
        public void Deployment_UnknownInterceptorClass_IsComponentInitializationError()
        {
            Configure("NonSingleton", "No.Such.Interceptor, Nowhere", ExpiredLicense);

            // The whole Start is inside the lambda: the error is expected while creating or
            // initialising, before any GetLicense.
            LicensingException ex = Assert.Throws<LicensingException>(() => Start());

            Assert.Same(ErrorCode.ComponentInitializationError, ex.ErrorCode);
        }

        [Fact]
        public void Lifecycle_CallsPassThroughTheConfiguredInterceptor_AndGetLicenseAfterDisposeFails()
        {
            // Named by assembly-qualified name so that the framework can load it from the test
            // assembly.
            Configure("Singleton", typeof(RecordingInterceptor).AssemblyQualifiedName, ExpiredLicense);
            LicensingLocal licensing = Start();

            licensing.OnRegister();
            licensing.OnReinit(null);
            licensing.OnRelease();
            licensing.Dispose();

            // OnReinit is absent because LicensingInterceptor has no OnReinit to override; OnInit
            // comes from Start and OnDispose from Dispose.
            Assert.Equal(new[] { "OnInit", "OnRegister", "OnRelease", "OnDispose" }, RecordingInterceptor.Calls);
            Assert.Throws<LicensingException>(() => licensing.GetLicense());
        }

        [Fact]
        public void Lifecycle_ProblemsReleasingAndDisposing_AreLoggedOnceNotThrown()
        {
            Configure("NonSingleton", typeof(FailingInterceptor).AssemblyQualifiedName, ExpiredLicense);
            LicensingLocal licensing = Start();
            // Log writes to Console.Error, so a StringWriter is swapped in and the original is
            // restored in finally.
            TextWriter standardError = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                licensing.OnRelease();
                // A second failing release must not log again.
                licensing.OnRelease();
                licensing.Dispose();
            }
            finally
            {
                Console.SetError(standardError);
            }

            // Exactly one match each: the first failure is logged, a repeated one is not, and
            // neither escapes as an exception.
            Assert.Single(Regex.Matches(log.ToString(), "Problems releasing"));
            Assert.Single(Regex.Matches(log.ToString(), "Problems disposing"));
        }

        [Fact]
        public void Observer_IsCalledBeforeGetLicense_AndNotAfterARefusal()
        {
            Configure("NonSingleton", "", ExpiredLicense);
            LicensingLocal licensing = Start();
            CountingObserver observer = new CountingObserver();
            licensing.Observer = observer;

            Assert.Throws<LicensingException>(() => licensing.GetLicense());

            // Pre runs before the refusal; Post would follow only a GetLicense that returns.
            Assert.Equal(1, observer.PreCalls);
            Assert.Equal(0, observer.PostCalls);
        }

        [Fact]
        public void GetInstanceInformation_DescribesTheDeployedService()
        {
            Configure("NonSingleton", "", ExpiredLicense);
            LicensingLocal licensing = Start();

            InstanceInformation info = licensing.GetInstanceInformation();

            // The component name matches the configuration section's name.
            Assert.Equal("Licensing", info.ComponentName);
            Assert.Equal(ImplementationClass, info.ImplementationClassName);
            Assert.Equal(typeof(LicensingLocal).Assembly.GetName().Version.ToString(), info.AssemblyVersion);
            Assert.Equal(Environment.MachineName, licensing.Host);
            // Port -1 and the local machine name are the expected values.
            Assert.Equal(-1, licensing.Port);
        }

        /// <summary>
        /// Does what the host does up to OnInit, without OnRegister.
        /// </summary>
        private static LicensingLocal Start()
        {
            LicensingLocal licensing = new LicensingLocal();
            licensing.OnInit(new SecurityCredentials("Tests"));
            return licensing;
        }

        private void Configure(string strategy, string interceptorClass, string license)
        {
            // The same path on every call, so a second Configure within a case overwrites the
            // first file.
            string path = Path.Combine(_folder, "TrackIt.config");
            // The texts are joined into the XML unescaped, so they must hold no markup characters.
            // The two strategy parameters name the stub strategy classes, and the License
            // section's text becomes its ConfigurationData.
            File.WriteAllText(path, "<Configuration><Section Name=\"ComponentFramework\">"
                + "<Parameter Name=\"SingletonInstanceCreationStrategy\" Class=\"" + typeof(SingletonInstanceCreationStrategy).AssemblyQualifiedName + "\" />"
                + "<Parameter Name=\"NonSingletonInstanceCreationStrategy\" Class=\"" + typeof(AlwaysCreateInstanceCreationStrategy).AssemblyQualifiedName + "\" />"
                + "</Section><Section Name=\"Licensing\">"
                + "<Parameter Name=\"ImplementationClass\" Value=\"" + ImplementationClass + "\" />"
                + "<Parameter Name=\"InstanceCreationStrategy\" Value=\"" + strategy + "\" />"
                + "<Parameter Name=\"InterceptorClass\" Value=\"" + interceptorClass + "\" />"
                + "</Section>" + (null == license ? "" : "<Section Name=\"License\">" + license + "</Section>") + "</Configuration>");
            Environment.SetEnvironmentVariable("TRACKIT_CONFIG", path);
        }

        private static void SetStatic(Type type, string name, object value)
        {
            type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }
    }

    /// <summary>
    /// Records each lifecycle call in order, then calls the base so that the secure delegator still
    /// runs.
    /// </summary>
    public class RecordingInterceptor : LicensingInterceptor
    {
        public static readonly List<string> Calls = new List<string>();

        public override void OnInit(object initData)
        {
            Calls.Add("OnInit");
            base.OnInit(initData);
        }

        public override void OnRegister()
        {
            Calls.Add("OnRegister");
            base.OnRegister();
        }

        public override void OnRelease()
        {
            Calls.Add("OnRelease");
            base.OnRelease();
        }

        public override void OnDispose()
        {
            Calls.Add("OnDispose");
            base.OnDispose();
        }
    }

    /// <summary>
    /// Throws from release and dispose instead of passing them on, so the logging case can check
    /// that LicensingLocal logs rather than throws.
    /// </summary>
    public sealed class FailingInterceptor : LicensingInterceptor
    {
        public override void OnRelease()
        {
            throw new InvalidOperationException("release failed");
        }

        public override void OnDispose()
        {
            throw new InvalidOperationException("dispose failed");
        }
    }

    /// <summary>
    /// Counts observer calls; it is set directly on the instance, not through the configuration.
    /// </summary>
    internal sealed class CountingObserver : AbstractLicensingObserver
    {
        public int PreCalls;
        public int PostCalls;

        public override void PreGetLicense()
        {
            PreCalls++;
        }

        public override void PostGetLicense()
        {
            PostCalls++;
        }
    }
}
