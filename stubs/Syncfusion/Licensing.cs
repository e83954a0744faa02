// Stand-in for Syncfusion.Licensing (SyncfusionLicenseProvider); records the key, unlocks nothing; not Syncfusion's code.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The key last passed to <see cref="RegisterLicense"/>; nothing checks or uses it.</summary>
        internal static string RegisteredLicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredLicenseKey = licenseKey;
        }
    }
}
