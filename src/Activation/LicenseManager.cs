/*
 * Thin layer over license storage and the license service. Being activated means a license is
 * stored, and a key succeeds only when the service returns a non-empty token, which is then saved.
 */
using System.Threading.Tasks;

namespace ServicePOS.Activation
{
    public static class LicenseManager
    {
        public static bool IsActivated()
        {
            return LicenseStorage.LicenseExists();
        }

        public static async Task<bool> Activate(string licenseKey)
        {
            string token = await LicenseService.Activate(licenseKey);                                             
            // A null or empty token means rejection, and nothing is written to storage in that
            // case.
            if (string.IsNullOrEmpty(token)) return false;
            LicenseStorage.SaveToken(token);
            return true;
        }
    }
}
