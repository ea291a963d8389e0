// Stand-in for Abt.Licensing (SciChart's licensing): it keeps no key and unlocks nothing.
namespace Abt.Licensing.Core
{
    /// <summary>
    /// Stand-in for the licence credentials.
    /// </summary>
    public static class Credentials
    {
        /// <summary>
        /// Accepts a licence contract and stores nothing: the stand-in has nothing to unlock.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }
    }
}
