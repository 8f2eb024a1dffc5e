// Stand-in for Syncfusion's licence provider: it keeps the key it is given and treats no key as valid.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        #region Fields
        private static string RegisteredKey;
        #endregion

        #region Methods
        /// <summary>
        /// Keeps the key. The stand-in has no licence of its own to check it against, so no key
        /// is ever reported valid.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }
        #endregion
    }
}
