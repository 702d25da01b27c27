/*
 * Declares the licensing error codes 2001 to 2004, each with its message and an optional details
 * template filled from the exception's arguments.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Licensing
{
    public sealed class LicensingErrorCode : ErrorCode
    {
        /// <summary>
        /// The arguments must come as company, a DateTime, and serial number, in that order, for
        /// {1:yyyy-MM-dd} to format the date.
        /// </summary>
        private const string LicenseDetails = "Company: {0}, valid to: {1:yyyy-MM-dd}, serial number: {2}.";

        public static readonly LicensingErrorCode LicenseIsExpired = new LicensingErrorCode(2001, "LicenseIsExpired", "The license is expired.", LicenseDetails);
        public static readonly LicensingErrorCode InvalidLicense = new LicensingErrorCode(2002, "InvalidLicense", "The license is not valid.", LicenseDetails);
        public static readonly LicensingErrorCode ConfigurationDataMissing = new LicensingErrorCode(2003, "ConfigurationDataMissing", "The license configuration data is missing.", "Section: {0}.");
        /// <summary>
        /// No details, so only the message is shown, whatever arguments are given.
        /// </summary>
        public static readonly LicensingErrorCode NoExpirationDateInDemoLicenseFile = new LicensingErrorCode(2004, "NoExpirationDateInDemoLicenseFile", "A demo license must name its expiration date.", null);

        private LicensingErrorCode(int code, string name, string message, string details)
            : base(code, name, message, details)
        {
        }
    }
}
