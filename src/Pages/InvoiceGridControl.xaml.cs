/*
 * Builds a printable receipt for one invoice. The constructor applies the receipt culture, then
 * LoadInvoice pulls the invoice, company, customer and items from the services into the XAML text
 * blocks. It hides blocks whose source value is empty or zero, and gives selected blocks
 * right-to-left flow for right-to-left languages. LoadInvoice fills the company name, VAT number
 * and rounded VAT amount before GenerateQRCode runs, because LoadQR reads those fields. The QR
 * image comes from QRCoder in the format named by the EncodingType setting and is turned into a
 * frozen WPF image. DirectPrint sends the whole grid to the configured printer.
 */
using QRCoder;
using ServicePOS.Data;
using ServicePOS.Database;
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.QRCodes;
using ServicePOS.Resources;
using ServicePOS.Services;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ServicePOS.Pages
{
    /// <summary>
    /// Interaction logic for InvoiceGridControl.xaml
    /// </summary>
    public partial class InvoiceGridControl : UserControl
    {
        /// <summary>
        /// Set once by the constructor and used for both the invoice and item lookups, so it must
        /// be assigned before LoadInvoice runs.
        /// </summary>
        private int _invoiceId;
        /// <summary>
        /// Stays null when the lookup finds nothing. LoadInvoice then returns early, and no QR code
        /// is made.
        /// </summary>
        private Invoice _invoice;
        /// <summary>
        /// Filled only when a company record exists; otherwise it stays null and the QR payload
        /// carries a null seller name.
        /// </summary>
        private string _companyName;
        private string _vatNumber;
        /// <summary>
        /// The invoice tax amount rounded to two decimals; it is the VAT value in every QR
        /// encoding.
        /// </summary>
        private decimal _vatAmount;
        public InvoiceGridControl(int invoiceId)
        {
            // Runs before InitializeComponent and LoadInvoice so the thread's UI culture is
            // already set when the localized Strings values are read for the labels.
            SetReceiptLanguage();

            InitializeComponent();
            _invoiceId = invoiceId;
            // Needs _invoiceId, so it must come after that assignment.
            LoadInvoice();
        }

        /// <summary>
        /// Apply the receipt language from settings with left-to-right flow and Latin digits
        /// </summary>
        public void SetReceiptLanguage()
        {
            var culture = new CultureInfo(Properties.Settings.Default.Language);
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag);
            this.FlowDirection = FlowDirection.LeftToRight;
            // The digit array is set on the same CultureInfo instance that was just made the
            // thread's UI culture. The separate instances created later in LoadInvoice and
            // FlowTextDirections do not get it.
            culture.NumberFormat.NativeDigits = new[]
                {
                "0", "1", "2", "3", "4",
                "5", "6", "7", "8", "9",
                };
        }

        /// <summary>
        /// Load invoice from db and create invoice object
        /// </summary>
        private void LoadInvoice()
        {
            try
            {
                // Every later step depends on this object, so a missing invoice shows an error and
                // stops here, leaving the receipt blank.
                _invoice = InvoiceService.GetInvoiceById(_invoiceId);
                
                if (_invoice == null)
                {
                    HandyMessageBox.Show("Invoice not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // With no company record, the header blocks keep their XAML defaults, and the
                // hiding checks below treat every company value as empty through the
                // null-conditional access.
                var company = CompanyService.GetCompany();
                if (company != null)
                {
                    _companyName = company.Name;
                    _vatNumber = company.VATNumber;

                    txtCompanyName.Text = company.Name;
                    txtSimplifiedInvoice.Text = company.InvoiceType;
                    txtVAT.Text = Strings.StrVatNo + ": " + company.VATNumber;
                    txtCR.Text = Strings.StrCR + ": " + company.CRNumber;
                    txtBranch.Text = Strings.StrBranch + ": " + company.BranchNumber;
                    txtAddress.Text = company.Address;
                    txtContact.Text = company.Contact;
                    // The logo is shown only for non-empty bytes; otherwise imgLogo keeps its XAML
                    // visibility.
                    if (company.Logo != null && company.Logo.Length > 0)
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        // The MemoryStream is not disposed. Without OnLoad caching, the image can
                        // still read from it after EndInit.
                        image.StreamSource = new MemoryStream(company.Logo);
                        image.EndInit();
                        imgLogo.Source = image;
                        imgLogo.Visibility = Visibility.Visible;
                    }
                }

                // 1. Header
                string invoiceStatus = _invoice.Status == "Cancelled" ? Strings.StrCancelled : Strings.StrRefunded;
                txtInvoiceNumber.Text = _invoice.InvoiceNumber ?? "";
                // Any status other than "Valid" adds a label on a new line. The label reads
                // cancelled only for "Cancelled"; every other non-valid status shows the refunded
                // text.
                if (_invoice.Status != "Valid")
                    txtInvoiceNumber.Text += "\n(" + invoiceStatus + ")";

                CultureInfo culture = new CultureInfo(Properties.Settings.Default.Language);
                // The day, month abbreviation and time follow the configured receipt language, not
                // the thread's formatting culture.
                string dateString = _invoice.IssueDate.ToString("dd-MMM-yyyy HH:mm", culture);
                txtDate.Text = Strings.StrDateTime + ": " + dateString;
                
                // A positive CustomerId is looked up. If that lookup returns null, the customer
                // line keeps its XAML default instead of falling back to walk-in.
                if (_invoice.CustomerId > 0)
                {
                    var customer = CustomerService.GetCustomerById(_invoice.CustomerId);
                    if (customer != null)
                        txtCustomer.Text = Strings.StrCustomer + ": " + customer.Name;
                }
                else
                    txtCustomer.Text = Strings.StrCustomer + ": " + "Walk-in";

                // 2. Items
                var items = InvoiceService.GetInvoiceItems(_invoiceId);
                itemsList.ItemsSource = items;

                // 3. Totals
                var currency = DatabaseManager.GetSetting("Currency");
                // An empty or missing setting falls back to "USD" for every total line.
                if (string.IsNullOrEmpty(currency)) currency = "USD";

                // N2 uses the thread's current culture, so 1234.5 shows as "USD 1,234.50" in a
                // culture with comma grouping.
                txtSubtotal.Text = $"{currency} {_invoice.SubTotal:N2}";
                txtDiscount.Text = $"{currency} {_invoice.DiscountAmount:N2}";
                txtNetTotal.Text = $"{currency} {_invoice.NetTotal:N2}";
                txtTax.Text = $"{currency} {_invoice.TaxAmount:N2}";
                txtTotal.Text = $"{currency} {_invoice.Total:N2}";
                
                // Rounds by formatting then parsing, both in the thread's current culture, so
                // separators match. For example, 12.3456 formats to "12.35" and parses back to
                // 12.35, and that value goes into the QR payload.
                _vatAmount = decimal.Parse(string.Format("{0:N2}", _invoice.TaxAmount));

                #region hide

                // Hidden, unlike Collapsed, keeps each block's space in the layout, so the
                // receipt's vertical spacing stays the same when a value is missing.
                if (string.IsNullOrEmpty(txtCompanyName.Text))
                    txtCompanyName.Visibility = Visibility.Hidden;

                if (string.IsNullOrEmpty(txtSimplifiedInvoice.Text))
                    txtSimplifiedInvoice.Visibility = Visibility.Hidden;

                if (string.IsNullOrEmpty(company?.VATNumber))
                    txtVAT.Visibility = Visibility.Hidden;
                if (string.IsNullOrEmpty(company?.CRNumber))
                    txtCR.Visibility = Visibility.Hidden;
                if (string.IsNullOrEmpty(company?.BranchNumber))
                    txtBranch.Visibility = Visibility.Hidden;
                if (string.IsNullOrEmpty(company?.Address))
                    txtAddress.Visibility = Visibility.Hidden;
                if (string.IsNullOrEmpty(company?.Contact))
                    txtContact.Visibility = Visibility.Hidden;
                // The footer is hidden based on the company note even though its text is assigned
                // further down.
                if (string.IsNullOrEmpty(company?.Note))
                    txtFooter.Visibility = Visibility.Hidden;

                // Discount and tax rows are hidden only when the amount is exactly zero.
                if (_invoice.DiscountAmount == 0)
                    GridDiscount.Visibility = Visibility.Hidden;

                if (_invoice.TaxAmount == 0)
                    GridTax.Visibility = Visibility.Hidden;
                
                if (!string.IsNullOrWhiteSpace(_invoice.Notes))
                {
                    txtNotes.Text = _invoice.Notes;
                    txtNotes.Visibility = Visibility.Visible;
                }

                // QR generation is skipped when the setting is empty or "None". It has to run
                // after the company fields and _vatAmount are set above.
                if (string.IsNullOrEmpty(Properties.Settings.Default.EncodingType)
                    || Properties.Settings.Default.EncodingType == "None")
                    imgQRCode.Visibility = Visibility.Hidden;
                else
                    GenerateQRCode();
                #endregion

                // With no company, this assigns null and the footer has already been hidden above.
                txtFooter.Text = company?.Note;

                // Runs last so the flow directions apply to blocks that already hold their text.
                FlowTextDirections();
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show("Error loading invoice: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Changes nothing for left-to-right languages. For right-to-left ones, the invoice number
        /// stays left-to-right and the date, customer, items and notes flow right-to-left, while
        /// the control itself stays left-to-right from SetReceiptLanguage.
        /// </summary>
        private void FlowTextDirections()
        {
            CultureInfo culture = new CultureInfo(Properties.Settings.Default.Language);
            if (culture.TextInfo.IsRightToLeft)
            {
                txtInvoiceNumber.FlowDirection = FlowDirection.LeftToRight;
                txtDate.FlowDirection = FlowDirection.RightToLeft;
                txtCustomer.FlowDirection = FlowDirection.RightToLeft;
                txtItems.FlowDirection = FlowDirection.RightToLeft;
                itemsList.FlowDirection = FlowDirection.RightToLeft;
                txtDate.FlowDirection = FlowDirection.RightToLeft;
                txtNotes.FlowDirection = FlowDirection.RightToLeft;
                stackInvoiceNo.FlowDirection = FlowDirection.RightToLeft;
                StackItems.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Create a qr code for the invoice when generate an invoice or print the preview
        /// </summary>
        private void GenerateQRCode()
        {
            // A failure in encoding or rendering shows a message, and imgQRCode keeps no source.
            try
            {
                var currency = DatabaseManager.GetSetting("Currency");
                if (string.IsNullOrEmpty(currency)) currency = "USD";


                imgQRCode.Source = LoadQR();
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show("Error generating QR code: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Prints gridInvoice as it is laid out, using the printer name from settings. Any
        /// exception is shown as a message instead of being thrown.
        /// </summary>
        public void DirectPrint()
        {
            try
            {
                PrinterHelper.PrintGridDirectly(gridInvoice, Properties.Settings.Default.PrinterName);
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Picks the QR text by the EncodingType setting: "TlvBase64", "SignedBase64" and "Base64"
        /// each have a branch, and any other value gets plain text. Every branch renders at
        /// error-correction level Q with 20 pixels per module. The paid amount is the invoice total
        /// and the VAT is the rounded _vatAmount.
        /// </summary>
        private BitmapImage LoadQR()
        {
            var payload = new InvoiceQrPayload
            {
                CompanyName = _companyName,
                VatNumber = _vatNumber,
                InvoiceNumber = _invoice.InvoiceNumber,
                PaidAmount = _invoice.Total,
                VatAmount = _vatAmount
            };

            if (Properties.Settings.Default.EncodingType == "TlvBase64")
            {
                // Only this branch includes the issue time, converted to UTC; the other branches
                // carry the invoice number instead.
                var output = ZATCA.GenerateZatcaQr(_companyName, _vatNumber, _invoice.IssueDate.ToUniversalTime(), payload.PaidAmount, payload.VatAmount);
                using Bitmap bitmap = new QRCoder.QRCode(new QRCoder.QRCodeGenerator().CreateQrCode(output, QRCodeGenerator.ECCLevel.Q))
                                    .GetGraphic(20);
                // The GDI bitmap is disposed by the using declaration when the method returns,
                // after the conversion has read it.
                return BitmapToBitmapImage(bitmap);
            }
            else if (Properties.Settings.Default.EncodingType == "SignedBase64")
            {
                var signedString = SignedEncoding.GenerateSignedQrPayload(payload);

                using Bitmap bitmap = new QRCoder.QRCode(new QRCoder.QRCodeGenerator().CreateQrCode(signedString, QRCodeGenerator.ECCLevel.Q))
                    .GetGraphic(20);
                return BitmapToBitmapImage(bitmap);
            }
            else if (Properties.Settings.Default.EncodingType == "Base64")
            {
                // Base64-encodes the same multi-line text that the plain branch writes as-is.
                var resultBase64 = BaseEncoding.Base64Encode($"Seller: {_companyName}\nVat No. {_vatNumber}\nInvoice No. {_invoice.InvoiceNumber}\nPaid Amount: {payload.PaidAmount}\nVAT Amount: {payload.VatAmount}");
                using Bitmap bitmap = new QRCoder.QRCode(new QRCoder.QRCodeGenerator().CreateQrCode(resultBase64, QRCodeGenerator.ECCLevel.Q))
                    .GetGraphic(20);

                return BitmapToBitmapImage(bitmap);
            }
            else
            {
                var QR_Content = $"Seller: {_companyName}\nVat No. {_vatNumber}\nInvoice No. {_invoice.InvoiceNumber}\nPaid Amount: {payload.PaidAmount}\nVAT Amount: {payload.VatAmount}";

                using Bitmap bitmap = new QRCoder.QRCode(new QRCoder.QRCodeGenerator().CreateQrCode(QR_Content, QRCodeGenerator.ECCLevel.Q))
                                        .GetGraphic(20);

                return BitmapToBitmapImage(bitmap);
            }
        }
        /// <summary>
        /// Turns a GDI bitmap into a WPF image by saving it as PNG into a memory stream and
        /// decoding that stream.
        /// </summary>
        private BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream at its end, so it is rewound before the decoder reads it.
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad decodes all pixels during EndInit, so the image still works after the
                // using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memory;
                bitmapImage.EndInit();
                // Freezing makes the image read-only and usable from other threads.
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }
    }
}
