using System;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The installed license, as LicenseBuilder reads it.
    /// </summary>
    public sealed class License
    {
        public string CompanyName { get; internal set; }

        public string SerialNumber { get; internal set; }

        public ProductType ProductType { get; internal set; }

        /// <summary>
        /// The date the license runs to; DateTime.MaxValue when it names none.
        /// </summary>
        public DateTime ValidToDate { get; internal set; }

        /// <summary>
        /// False when the text had no ValidToDate; ValidToDate is then DateTime.MaxValue.
        /// </summary>
        public bool ValidToDateDefined { get; internal set; }

        /// <summary>
        /// True when the license names a company and a serial number and its ValidToDate has not passed.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The date has no time part, so ValidToDate=2020-06-30 counts as passed from
                // 2020-06-30 00:00:00 on, not at the end of that day. ProductType plays no part
                // here.
                return !string.IsNullOrEmpty(CompanyName) && !string.IsNullOrEmpty(SerialNumber) && DateTime.Now <= ValidToDate;
            }
        }
    }
}
