// Stands in for the TrackIt utility libraries (TrackIt.Utility.Common, TrackIt.Utility.Encryption).
using System;
using System.Security.Cryptography;
using System.Text;

namespace TrackIt.Utility.Common
{
    public static class ValueUtility
    {
        public static bool IsNotEmptyOrNullString(string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }

    public static class SystemUtility
    {
        public static int CurrentThreadId
        {
            get { return Environment.CurrentManagedThreadId; }
        }

        public static string GetAssemblyVersionAsString(object instance)
        {
            return instance.GetType().Assembly.GetName().Version.ToString();
        }
    }
}

namespace TrackIt.Utility.Encryption
{
    public static class ComponentEncryption
    {
        /// <summary>
        /// A component's password: the SHA-256 hash of its name.
        /// </summary>
        public static string CreateComponentPassword(string name)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(name)));
        }
    }
}
