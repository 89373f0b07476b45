// Stand-in for the licence server client, which cannot be had here: every licence and processor tier
// is refused, so nothing is ever checked out.
namespace BelneLia.ZALRONIX.Infrastructure.Helpers
{
    public static class LicenseHelper
    {
        public static bool ValidateLicense()
        {
            return false;
        }

        public static bool ValidateTierLicense(int tier)
        {
            return false;
        }

        public static void ReleaseLicense()
        {
            // nothing was granted, so there is nothing to give back
        }

        public static void ReleaseTierLicenses()
        {
            // nothing was granted, so there is nothing to give back
        }
    }
}
