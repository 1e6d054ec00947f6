/*
 * Checks rules that don't use the shared database fixtures: the ZATCA QR bytes and the signed QR
 * payload, receipt resource texts, the licence state, password hashing, and how DatabaseManager
 * picks a connection and reports a failed write. Some tests change process-wide state: the current
 * culture, an environment variable and Settings.Default. JobTests sets the settings again before
 * each of its tests, and the assembly runs its tests one at a time.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ServicePOS.Activation;
using ServicePOS.Data;
using ServicePOS.Helpers;
using ServicePOS.Properties;
using ServicePOS.QRCodes;
using ServicePOS.Resources;
using Xunit;

namespace ServicePOS.Tests
{
    public class RulesTests
    {
        [Fact]
        public void QrCode_TlvBytesAndSignedPayload()
        {
            // A Hijri calendar and an Arabic decimal separator must not reach the QR.
            CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
            // The timestamp is built from a date with no kind set, and the expected text keeps its
            // clock time with a Z added.
            byte[] tlv = Convert.FromBase64String(ZATCA.GenerateZatcaQr("Shop", "123", new DateTime(2026, 1, 2, 3, 4, 5), 115m, 15m));
            // Each field is a tag byte, then a length byte that counts the UTF-8 bytes of the
            // value, then the value. In the ZATCA QR layout these are 1 seller name (4 for
            // "Shop"), 2 VAT number (3), 3 timestamp (20), 4 invoice total (6 for "115.00") and 5
            // VAT amount (5 for "15.00").
            byte[] expected = new byte[] { 1, 4 }.Concat(Encoding.UTF8.GetBytes("Shop"))
                .Concat(new byte[] { 2, 3 }).Concat(Encoding.UTF8.GetBytes("123"))
                .Concat(new byte[] { 3, 20 }).Concat(Encoding.UTF8.GetBytes("2026-01-02T03:04:05Z"))
                .Concat(new byte[] { 4, 6 }).Concat(Encoding.UTF8.GetBytes("115.00"))
                .Concat(new byte[] { 5, 5 }).Concat(Encoding.UTF8.GetBytes("15.00")).ToArray();
            Assert.Equal(expected, tlv);

            string signed = SignedEncoding.GenerateSignedQrPayload(new InvoiceQrPayload { InvoiceNumber = "INV-000001", CompanyName = "Shop", PaidAmount = 115m });
            Assert.True(SignedEncoding.VerifySignedQrPayload(signed));

            // Decoding, changing the text 115 to 1 and encoding again still gives valid Base64. So
            // the rejection has to come from checking the content, not from bad encoding.
            string tampered = BaseEncoding.Base64Encode(BaseEncoding.Base64Decode(signed).Replace("115", "1"));
            Assert.False(SignedEncoding.VerifySignedQrPayload(tampered));
        }

        [Fact]
        public void ReceiptStrings_ResolveWithoutTheColonTheirCallersAppend()
        {
            // The expected texts are English, with no trailing colon, because callers add the
            // colon themselves.
            Assert.Equal(new[] { "VAT No", "CR", "Branch", "Date & Time", "Customer", "Valid" },
                new[] { Strings.StrVatNo, Strings.StrCR, Strings.StrBranch, Strings.StrDateTime, Strings.StrCustomer, Strings.StrValid });
        }

        [Fact]
        public void Licence_NotActivatedWithoutAStoredLicence()
        {
            string appData = Path.Combine(Path.GetTempPath(), $"servicepos-appdata-{Guid.NewGuid():N}");
            // On Unix systems .NET takes the application data folder from XDG_CONFIG_HOME, so this
            // points it at a new temp path that does not exist.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);

            Assert.False(LicenseManager.IsActivated());
        }

        [Fact]
        public void SecurityHelper_HashVerifiesInEitherCaseOnlyForItsPassword()
        {
            string hash = SecurityHelper.HashPassword("admin123");

            // The hash still verifies after being upper-cased, so comparing hex ignores case.
            Assert.True(SecurityHelper.VerifyPassword("admin123", hash.ToUpperInvariant()));
            Assert.False(SecurityHelper.VerifyPassword("admin124", hash));

            // Salted: equal passwords hash apart. A hash stored before salting still verifies.
            Assert.NotEqual(hash, SecurityHelper.HashPassword("admin123"));
            // Convert.ToHexString writes upper-case hex of a plain SHA-256 with no salt.
            string unsalted = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("admin123")));
            Assert.True(SecurityHelper.VerifyPassword("admin123", unsalted));
            Assert.False(SecurityHelper.VerifyPassword("admin124", unsalted));
        }

        [Fact]
        public void DatabaseManager_EmptyTypeIsSQLiteAndAFailedSettingReachesTheCaller()
        {
            // The folder in this path is never created, and SQLite does not create folders, so any
            // write to this database fails.
            string missing = $"Data Source={Path.Combine(Path.GetTempPath(), $"servicepos-none-{Guid.NewGuid():N}", "x.db")};Version=3;";
            // An empty DatabaseType must fall back to SQLite. These values stay set after the
            // test; JobTests' constructors set them again.
            Settings.Default.DatabaseType = "";
            Settings.Default.SQLiteString = missing;

            using (var connection = DatabaseManager.GetConnection())
                Assert.IsType<SQLiteConnection>(connection);

            // The database's own error, with the connection settings left as they were.
            Assert.Throws<SQLiteException>(() => DatabaseManager.SetSetting("TaxRate", "15"));
            Assert.Equal(missing, Settings.Default.SQLiteString);
        }
    }
}
