/*
 * Converts text to and from Base64 through UTF-8, and builds and checks signed invoice QR
 * payloads. GenerateSignedQrPayload serializes an InvoiceQrPayload to JSON and computes an
 * HMAC-SHA256 of those UTF-8 bytes with SecretKey. It wraps the payload and the Base64 signature
 * in an outer JSON object, then Base64-encodes that. VerifySignedQrPayload reverses these steps,
 * recomputes the HMAC over the data element's raw text with the same key, and compares the two
 * with FixedTimeEquals.
 */
using System;
using System.Text.Json;
using System.Security.Cryptography;
using System.Text;

namespace ServicePOS.QRCodes
{
    public static class BaseEncoding
    {
        /// <summary>
        /// Throws FormatException when the input is not valid Base64.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            byte[] base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }
    }

    public class InvoiceQrPayload
    {
        public string InvoiceNumber { get; set; }
        public string CompanyName { get; set; }
        public string VatNumber { get; set; }

        public decimal PaidAmount { get; set; } = 0.00m;
        public decimal VatAmount { get; set; } = 0.00m;
    }

    public class SignedEncoding
    {
        /// <summary>
        /// Generation and verification both key the HMAC with these bytes, so changing them makes
        /// every earlier payload fail verification.
        /// </summary>
        private static readonly byte[] SecretKey = System.Text.Encoding.UTF8.GetBytes("YOUR-QR-SIGNING-KEY");

        public static string GenerateSignedQrPayload(InvoiceQrPayload payload)
        {
            string dataJson = System.Text.Json.JsonSerializer.Serialize(payload);

            // Manually compute HMACSHA256
            using var hmac = new System.Security.Cryptography.HMACSHA256(SecretKey);
            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(dataJson);
            byte[] hashBytes = hmac.ComputeHash(dataBytes);
            string sig = Convert.ToBase64String(hashBytes);

            // The signature sits beside the payload object rather than inside it, so the signed
            // bytes never include the signature itself.
            var outer = new
            {
                data = payload,
                sig = sig
            };

            string outerJson = System.Text.Json.JsonSerializer.Serialize(outer);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(outerJson));
        }

        /// <summary>
        /// The loop ORs the XOR of every byte pair and does not stop at the first difference. For
        /// {1,2} and {1,3}, result goes from 0 to 1, giving false. Null or unequal-length input
        /// returns false before the loop.
        /// </summary>
        public static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            if (a == null || b == null) return false;
            if (a.Length != b.Length) return false;

            int result = 0;
            for (int i = 0; i < a.Length; i++)
            {
                result |= a[i] ^ b[i];
            }
            return result == 0;
        }

        public static bool VerifySignedQrPayload(string base64QrPayload)
        {
            string outerJson = System.Text.Encoding.UTF8.GetString(
                Convert.FromBase64String(base64QrPayload)
            );

            using var doc = System.Text.Json.JsonDocument.Parse(outerJson);
            var root = doc.RootElement;
            var dataElement = root.GetProperty("data");
            string sigInBase64 = root.GetProperty("sig").GetString();

            // The hash covers the exact text of the data element, so it matches only when that
            // text is byte-for-byte the JSON that generation hashed. GetProperty throws when data
            // or sig is absent.
            string dataJson = dataElement.GetRawText();

            using var hmac = new System.Security.Cryptography.HMACSHA256(SecretKey);
            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(dataJson);
            byte[] computedHash = hmac.ComputeHash(dataBytes);

            byte[] receivedSig = Convert.FromBase64String(sigInBase64);

            return FixedTimeEquals(receivedSig, computedHash);
        }
    }
}
