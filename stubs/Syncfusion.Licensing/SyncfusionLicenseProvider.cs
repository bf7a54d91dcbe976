// Stand-in for Syncfusion.Licensing (not served here): keeps the key given; no key is valid here,
// so it says once that the controls are unlicensed, and the controls work on.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static bool told;

        public static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
            if (told) return;
            told = true;
            Console.WriteLine("Syncfusion stand-in: the license key is not valid here; the controls run unlicensed.");
        }
    }
}
