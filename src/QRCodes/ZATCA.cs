using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ServicePOS.QRCodes
{
    /// <summary>
    /// Builds the tax-authority QR as Base64 of concatenated tag-length-value fields with tags 1 to
    /// 5.
    /// </summary>
    public static class ZATCA
    {
        /// <summary>
        /// Both the tag and the length are single bytes. A value over 255 UTF-8 bytes would have
        /// its length truncated by the cast, and the output would be corrupted. Multi-byte
        /// characters count by byte: a name of 3 two-byte letters gets length 6.
        /// </summary>
        private static byte[] TLV(int tag, string value)
        {
            var valueBytes = Encoding.UTF8.GetBytes(value);
            return new byte[] { (byte)tag, (byte)valueBytes.Length }.Concat(valueBytes).ToArray();
        }

        public static string GenerateZatcaQr(
            string sellerName,
            string vatNumber,
            DateTime invoiceDate,
            decimal invoiceTotal,
            decimal vatAmount)
        {
            var tlvBytes = new List<byte>();
            tlvBytes.AddRange(TLV(1, sellerName));   // Seller name
            tlvBytes.AddRange(TLV(2, vatNumber));    // VAT number
            // "Z" here is a literal character, not an offset conversion; the caller must pass a
            // date that is already UTC. The invariant culture keeps the Gregorian calendar and ":".
            tlvBytes.AddRange(TLV(3, invoiceDate.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))); // ISO 8601
            // The fixed "0.00" format gives two decimals, for example 115 becomes "115.00". The
            // decimal separator is always a dot.
            tlvBytes.AddRange(TLV(4, invoiceTotal.ToString("0.00", CultureInfo.InvariantCulture))); // Invoice total
            tlvBytes.AddRange(TLV(5, vatAmount.ToString("0.00", CultureInfo.InvariantCulture)));    // VAT amount

            return Convert.ToBase64String(tlvBytes.ToArray());
        }
    }
}
