using System;
using System.Collections.Generic;
using System.Globalization;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// Builds a License from its text: one Name=Value a line, for CompanyName, SerialNumber,
    /// ProductType (Full or Demo) and the optional ValidToDate (yyyy-MM-dd).
    /// </summary>
    public sealed class LicenseBuilder
    {
        /// <exception cref="LicensingException">InvalidLicense when the text cannot be read.</exception>
        public License BuildLicense(string licenseText)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Splits on '\n' only; a '\r' from CRLF text stays on the value until Trim removes it.
            foreach (string line in licenseText.Split('\n'))
            {
                int index = line.IndexOf('=');
                // Skips lines without '=' and lines that start with '=' (an empty name).
                if (index > 0)
                {
                    // A later duplicate name overwrites an earlier one. The value keeps any
                    // further '=': "A=b=c" gives "b=c".
                    values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }

            License license = new License();
            try
            {
                // A missing CompanyName or SerialNumber gives null here rather than an error;
                // IsValid is then false.
                license.CompanyName = values.GetValueOrDefault("CompanyName");
                license.SerialNumber = values.GetValueOrDefault("SerialNumber");
                // ProductType is required. A missing key or an unknown name ("demo" in lower case,
                // for one) throws, and the catch turns that into InvalidLicense.
                license.ProductType = (ProductType)Enum.Parse(typeof(ProductType), values["ProductType"]);
                license.ValidToDateDefined = values.ContainsKey("ValidToDate");
                // Only the exact format is accepted: "30.06.2020" fails and becomes
                // InvalidLicense.
                license.ValidToDate = license.ValidToDateDefined
                    ? DateTime.ParseExact(values["ValidToDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : DateTime.MaxValue;
            }
            catch (Exception ex)
            {
                // convert all read errors into licensing exceptions
                throw new LicensingException(ex, LicensingErrorCode.InvalidLicense);
            }
            return license;
        }
    }
}
