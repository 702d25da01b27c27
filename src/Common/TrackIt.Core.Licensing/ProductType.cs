/*
 * License kinds; LicenseBuilder parses ProductType text by these exact names.
 */
namespace TrackIt.Core.Licensing
{
    public enum ProductType
    {
        Full,
        Demo
    }
}
