/*
 * Sends the license key and this machine's fingerprint as a JSON POST to the activation endpoint
 * and returns the raw response body unparsed. A non-success status or any thrown exception gives
 * null, and exceptions are also shown to the user in an error dialog.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ServicePOS.Activation;

public static class LicenseService
{
    private static string API_URL = "https://licensing.example/api/ServicePOS/activate.php";
    public static async Task<string> Activate(string licenseKey)
    {
        try
        {
            var payload = new
            {
                licenseKey = licenseKey,
                machine = MachineFingerprint.GetFingerprint(),
            };

            string json = JsonConvert.SerializeObject(payload);

            // A new client is created for each call and disposed when the method returns.
            using var client = new HttpClient();

            var response = await client.PostAsync(
                API_URL,
                new StringContent(json, Encoding.UTF8, "application/json")
            );

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            string result = await response.Content.ReadAsStringAsync();

            return result;
        }
        catch (Exception ex)
        {
            Dialogs.HandyMessageBox.Show(ex.Message, "Error",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Error);
            return null;
        }
    }
}
