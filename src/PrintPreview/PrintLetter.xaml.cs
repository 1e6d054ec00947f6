/*
 * Builds a printable invoice letter as a WPF FlowDocument, shows it in a preview window and sends
 * it to a chosen local or connected printer. The constructor switches the thread UI culture to the
 * saved Language setting, and OnClosed puts the earlier one back. The loaded handler fills the
 * printer and paper choices, adds one table row per invoice item, then reads the invoice, customer
 * and company, fills header, footer, QR image and totals, and applies saved margins and logo
 * choice. The invoice, customer and company fields are set during loading and later read by QR
 * generation and printing. Printing asks for confirmation, then sends one print job per copy.
 */
using ServicePOS.Data;
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.QRCodes;
using ServicePOS.Resources;
using ServicePOS.Services;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ServicePOS.PrintPreview
{
    /// <summary>
    /// Interaction logic for PrintLetter.xaml
    /// </summary>
    public partial class PrintLetter : Window
    {
        private int _invoiceId;
        private int _customerId;
        private CultureInfo _originalUICulture;
        /// <summary>
        /// Set in LoadCompanyDetails and read by LoadLogo and LoadQR; it stays null when no company
        /// is stored.
        /// </summary>
        private Company company;
        /// <summary>
        /// Set first in LoadInvoice; every later loading step and PrintFlowDocument's job name read
        /// it, so it must exist for the given id.
        /// </summary>
        private Invoice invoice;
        private Customer customer;
        public PrintLetter(int invoiceId)
        {
            // Captured before SetReceiptLanguage replaces it, so OnClosed restores the culture in
            // effect before the window opened.
            _originalUICulture = Thread.CurrentThread.CurrentUICulture;
            // Runs before InitializeComponent so anything looked up while the XAML loads already
            // sees the receipt UI culture.
            SetReceiptLanguage();
            InitializeComponent();
            _invoiceId = invoiceId;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddPrintersAndSettings();
                // Builds the item rows from the invoice id alone, so it does not need the invoice
                // object that LoadInvoice loads next.
                LoadData();

                LoadInvoice();
                // The status text block starts hidden; the save and print handlers show it briefly
                // with their own messages.
                this.blPrinterSaved.Visibility = Visibility.Hidden;

                this.txtTopMargin.Value = Properties.Settings.Default.TopMargin;
                this.txtBottomMargin.Value = Properties.Settings.Default.BottomMargin;
                // Setting IsChecked may raise the checked or unchecked handler, which writes
                // PrintLogo back and loads the logo only if none was loaded by LoadCompanyDetails.
                this.chkPrintLogo.IsChecked = Properties.Settings.Default.PrintLogo;

                // Check if the Output Language is RTL then apply RTL
                CultureInfo receiptCulture = new CultureInfo(Properties.Settings.Default.Language);
                if (receiptCulture.TextInfo.IsRightToLeft)
                {
                    // Only the document viewer is flipped; nothing within this window turns it
                    // back to left to right.
                    DocumentViewer.FlowDirection = FlowDirection.RightToLeft;
                }

                // Runs after the printer list is filled so the saved printer name can be matched
                // against it.
                CheckPrinterExist();
                cmbPrinters.Focus();
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, "Printing Invoice", "error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// set receipt language based on the language in the settings
        /// </summary>
        private void SetReceiptLanguage()
        {
            // The same Language setting is parsed again in Page_Loaded and LoadCompanyDetails. An
            // invalid culture name throws here, inside the constructor, before the window exists.
            CultureInfo culture = new CultureInfo(Properties.Settings.Default.Language);
            Thread.CurrentThread.CurrentUICulture = culture;
            // WPF elements default to en-US for formatting and text; this makes the window follow
            // the receipt culture instead.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag);
            // Changes the native digit list on the same culture object now set as the thread UI
            // culture.
            culture.NumberFormat.NativeDigits = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        }
        protected override void OnClosed(System.EventArgs e)
        {
            Thread.CurrentThread.CurrentUICulture = _originalUICulture;
            // Resets the window's own flow direction as it closes, together with the culture
            // restored above.
            FlowDirection = FlowDirection.LeftToRight;
            base.OnClosed(e);
        }
        private void AddPrintersAndSettings()
        {
            try
            {
                using LocalPrintServer printServer = new LocalPrintServer();

                // Retrieving collection of local printer on user machine
                using PrintQueueCollection localPrinterCollection =
                    printServer.GetPrintQueues(new[]
                    {
                        EnumeratedPrintQueueTypes.Local,
                        EnumeratedPrintQueueTypes.Connections
                    }
                );

                // Each name is kept as a plain string, so later lookups match printers by name
                // only.
                foreach (PrintQueue printer in localPrinterCollection)
                {
                    cmbPrinters.Items.Add(printer.Name);
                    // Only the name is needed, so each queue is released right away; the
                    // collection itself is released by its using declaration.
                    printer.Dispose();
                }
                // Any saved value other than exactly "A4", including an empty one, selects index
                // 1, the Letter entry.
                cmbPaperSize.SelectedIndex = Properties.Settings.Default.PaperSize != "A4" ? 1 : 0;
                // Called directly as well, so the page size matches the selection whether or not
                // the change event fired.
                AdjustPaperSize();
            }
            catch (Exception e)
            {
                MsgBox.Show(e.Message, "Error", "error", MessageBoxButton.OK);
            }
        }
        private void CheckPrinterExist()
        {
            // Ensure case-insensitive comparison if necessary
            var itemCollection = cmbPrinters.Items.Cast<string>().ToList();
            // Case-insensitive, so a saved "office printer" still selects "Office Printer"; when
            // no name matches, FindIndex gives -1 and the selection is left as it was.
            int index = itemCollection.FindIndex(item => item.Equals(Properties.Settings.Default.PrinterName,
                                               StringComparison.OrdinalIgnoreCase));

            if (index != -1)
            {
                cmbPrinters.SelectedIndex = index;
            }
        }
        private void cmbPaperSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AdjustPaperSize();
        }
        private void AdjustPaperSize()
        {
            //297mm x 210mm A4 Paper default
            if (cmbPaperSize.SelectedIndex == 0)
            {
                // A4 297mm, x 210mm - Calculate at 96DPI
                this.MainFlowDoc.PageHeight = 1122.5;
                // Millimetres to pixels at 96 DPI: 297 / 25.4 × 96 ≈ 1122.5 and 210 / 25.4 × 96 ≈
                // 793.7.
                this.MainFlowDoc.PageWidth = 793.7;
            }
            else //Letter
            {
                // Letter 11" x 8.5" - Calculate at 96DPI
                this.MainFlowDoc.PageHeight = 11 * 96d;
                // 11 × 96 gives a height of 1056 pixels and 8.5 × 96 a width of 816.
                this.MainFlowDoc.PageWidth = 8.5 * 96d;
            }
        }
        private void ButtonSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // An empty printer choice stores nothing and shows a message that hides itself after
            // two seconds.
            if (string.IsNullOrEmpty(cmbPrinters.Text))
            {
                this.blPrinterSaved.Text = "Please select valid printer";
                this.blPrinterSaved.Visibility = Visibility.Visible;
                // The continuation runs on a thread-pool thread, so the text block is changed
                // through the Dispatcher.
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.blPrinterSaved.Visibility = Visibility.Hidden;
                    });
                });
                return;
            }
            Properties.Settings.Default.PrinterName = cmbPrinters.Text;
            // The paper size is stored as its display text, which AddPrintersAndSettings later
            // compares with "A4".
            Properties.Settings.Default.PaperSize = cmbPaperSize.Text;
            // ApplyOtherSettings may refuse the margins; the Save below still stores the printer
            // name and paper size.
            ApplyOtherSettings();

            Properties.Settings.Default.Save();
            this.blPrinterSaved.Visibility = Visibility.Visible;
            Task.Delay(2000).ContinueWith(_ =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.blPrinterSaved.Visibility = Visibility.Hidden;
                });
            });
            // Apply Top/Bottom margins to the UI
            double topMargin = txtTopMargin.Value;
            // The preview takes the margins from the boxes directly, whether or not they were
            // stored.
            double bottomMargin = txtBottomMargin.Value;

            TopGrid.Margin = new Thickness(0, topMargin, 0, 0);
            txtFooter.Margin = new Thickness(0, 0, 0, bottomMargin);
        }
        private void ApplyOtherSettings()
        {
            // If either value is above 200, neither margin is stored; for example top 250 and
            // bottom 20 leaves both saved values as they were.
            if (txtTopMargin.Value > 200 || txtBottomMargin.Value > 200)
            {
                MsgBox.Show("Max Top/Bottom margins cannot exceed 200.", "Invoice Settings", "info", MessageBoxButton.OK);
                return;
            }
            Properties.Settings.Default.TopMargin = txtTopMargin.Value;
            Properties.Settings.Default.BottomMargin = txtBottomMargin.Value;
        }
        private void chkPrintLogo_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.PrintLogo = true;
            imgLogo.Visibility = Visibility.Visible;
            // Loads the logo only the first time it is shown; after that, checking the box only
            // makes it visible again.
            if (imgLogo.Source == null)
            {
                LoadLogo();
            }
        }
        private void chkPrintLogo_Unchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.PrintLogo = false;
            // Collapsed removes the logo's space from the layout; the loaded image is kept for a
            // later check.
            imgLogo.Visibility = Visibility.Collapsed;
        }
        public bool IsPositiveInt(string input)
        {
            // Only text that parses as an int and is at least 1 passes: "3" is true, while "0",
            // "-3" and "abc" are false.
            if (int.TryParse(input, out int result))
            {
                return result > 0;
            }
            return false;
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Typed input containing any non-digit character is marked handled and so never
            // reaches the box; "7" goes through, "-" or "." does not.
            e.Handled = regex.IsMatch(e.Text);
        }
        private void txtCopies_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Blocks Ctrl+C, Ctrl+V, Ctrl+X, Shift+Insert, Ctrl+Insert and Shift+Delete, so text
            // cannot be pasted or cut past the digit-only filter; && binds tighter than ||, so
            // each key and modifier pair is its own case.
            if (Keyboard.Modifiers == ModifierKeys.Control &&
                 (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X) ||
                 e.Key == Key.Insert && Keyboard.Modifiers == ModifierKeys.Shift ||
                 e.Key == Key.Insert && Keyboard.Modifiers == ModifierKeys.Control ||
                 e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
                e.Handled = true;
        }
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The window closes after PrintInvoice, also when the user answers No. It stays open
            // on a missing printer or an invalid copy count, so the message can be read.
            if (PrintInvoice())
                this.Close();
        }
        /// <summary>
        /// Returns false when the printer or the copy count is refused.
        /// </summary>
        private bool PrintInvoice()
        {
            // An empty printer choice returns false before any copy count is read.
            if (string.IsNullOrEmpty(cmbPrinters.Text))
            {
                this.blPrinterSaved.Text = "Please select a valid printer";
                this.blPrinterSaved.Visibility = Visibility.Visible;
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.blPrinterSaved.Visibility = Visibility.Hidden;
                    });
                });
                return false;
            }
            // After the int cast the count is turned back into text and checked by IsPositiveInt,
            // so only counts of 1 or more reach the printer.
            int copies = (int)txtCopies.Value;
            if (IsPositiveInt($"{copies}"))
            {
                var message = "Print document using the printer:\n" + cmbPrinters.Text + "?";
                if (HandyMessageBox.Show(message, "Printer", MessageBoxButton.YesNo,
                   MessageBoxImage.Asterisk) == MessageBoxResult.No)
                {
                    // Answering No still returns true, which makes the caller close the window
                    // without printing.
                    return true;
                }
                // Each copy is a separate print job; PrintFlowDocument lists the print queues
                // again for every copy.
                for (var i = 0; i < copies; i++)
                {
                    PrintFlowDocument(MainFlowDoc);
                }
                return true;
            }
            else
            {
                this.blPrinterSaved.Text = "Please select a valid number.";
                this.blPrinterSaved.Visibility = Visibility.Visible;
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.blPrinterSaved.Visibility = Visibility.Hidden;
                    });
                });
                return false;
            }
        }
        public void PrintFlowDocument(FlowDocument doc)
        {
            using LocalPrintServer printServer = new LocalPrintServer();
            // The queue is taken from the same list the combo box was filled from, so a connected
            // network printer is found as well as a local one.
            using PrintQueueCollection printQueues = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
            using PrintQueue printerQueue = printQueues.First(queue => queue.Name == cmbPrinters.Text);
            PrintDialog printDialog = new PrintDialog
            {
                PrintQueue = printerQueue,
                PrintTicket = printerQueue.DefaultPrintTicket
            };
            // The paginator lays out pages using the PageHeight and PageWidth set by
            // AdjustPaperSize.
            var paginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;
            // The spooler job name is "Invoice: " followed by the invoice number, and the
            // printer's default ticket is used.
            printDialog.PrintDocument(paginator, "Invoice: " + invoice.InvoiceNumber);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // ////////////
            // Shortcuts  //
            // ////////////
            //F12 => Print
            if (e.Key == Key.F12 && PrintInvoice())
            {
                this.Close();
            }
        }
        private void LoadInvoice()
        {
            invoice = InvoiceService.GetInvoiceById(_invoiceId);
            // The customer is looked up through the invoice's CustomerId, so the invoice must be
            // loaded first.
            customer = CustomerService.GetCustomerById(invoice.CustomerId);
            var currency = DatabaseManager.GetSetting("Currency");
            // LoadCompanyDetails must run before GenerateQRCode and AddTotals: the QR reads the
            // company field, and AddTotals hides the header texts this fills.
            LoadCompanyDetails();
            LoadCustomerDetails();
            GenerateQRCode();
            AddTotals();
            ApplyTopBottomMargin();
        }
        private void LoadCompanyDetails()
        {
            // Header
            company = CompanyService.GetCompany();
            txtInvoiceNo.Text = invoice.InvoiceNumber;

            // Load Date According to it's culture, either Hijri or Gregorian
            var culture = new CultureInfo(Properties.Settings.Default.Language);
            // Month names and the calendar follow the Language culture's default calendar, so the
            // same date can print in different calendars.
            txtInvoiceDate.Text = invoice.IssueDate.ToString("dd-MMM-yyyy HH:mm", culture);

            // Any status other than "Valid" or "Cancelled", including null, shows the refunded
            // text.
            string validity = invoice.Status == "Valid"
                       ? Strings.StrValid
                       : invoice.Status == "Cancelled"
                           ? Strings.StrCancelled
                           : Strings.StrRefunded;

            txtInvoiceValidity.Text = validity;

            // Every status except "Valid" shows in red, whichever of the two other texts was
            // chosen.
            if (invoice.Status != "Valid")
            {
                txtInvoiceValidity.Foreground = Brushes.Red;
            }
            if (company == null)
            {
                // The invoice number, date and status are already set; without a company, the
                // header details, footer and logo stay empty.
                return;
            }
            txtInvoiceType.Text = company.InvoiceType;
            txtCompanyName.Text = company.Name;
            string details = string.Empty;

            if (!string.IsNullOrEmpty(company.VATNumber))
            {
                details += Strings.StrVatNo + ": " + company.VATNumber + "\n";
            }

            if (!string.IsNullOrEmpty(company.CRNumber))
            {
                details += Strings.StrCR + ": " + company.CRNumber + "\n";
            }

            if (!string.IsNullOrEmpty(company.BranchNumber))
            {
                details += Strings.StrBranch + ": " + company.BranchNumber + "\n";
            }

            if (!string.IsNullOrEmpty(company.Address))
            {
                details += company.Address + "\n";
            }

            if (!string.IsNullOrEmpty(company.Contact))
            {
                details += company.Contact;
            }
            // Removes the line break left when a later field is empty; for example, only a VAT
            // number gives one line with no trailing break.
            txtCompanyDetails.Text = details.TrimEnd(new[] { '\r', '\n' });

            // Footer
            txtCustomerNote.Text = invoice.Notes;
            txtFooter.Text = company.Note;
            LoadLogo();
        }
        private void LoadLogo()
        {
            // Needs both the PrintLogo setting and non-empty logo bytes; otherwise the image is
            // left as it was.
            if (Properties.Settings.Default.PrintLogo && company?.Logo != null && company.Logo.Length > 0)
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(company.Logo);
                bitmapImage.EndInit();

                Image imgControl = new Image();
                imgControl.Source = bitmapImage;
                imgControl.Width = 120;
                imgControl.Height = 120;
                imgControl.Stretch = Stretch.Uniform;

                // The decoded image is shown in the logo control and made visible, which also
                // undoes an earlier collapse.
                imgLogo.Source = bitmapImage;
                imgLogo.Visibility = Visibility.Visible;
            }
        }
        private void LoadCustomerDetails()
        {
            if (customer != null)
            {
                // An empty name prints as "-" so the name line is never blank.
                txtCustomerName.Text = string.IsNullOrEmpty(customer.Name) ? "-" : customer.Name;
                string details = "";
                if (!string.IsNullOrEmpty(customer.Phone))
                {
                    details += customer.Phone + "\n";
                }
                if (!string.IsNullOrEmpty(customer.Email))
                {
                    details += customer.Email + "\n";
                }
                if (!string.IsNullOrEmpty(customer.Address))
                {
                    details += customer.Address;
                }
                // Trim removes the break left after the phone or email when the address is empty.
                txtCustomerDetails.Text = details.Trim();
            }
        }
        private void LoadData()
        {
            var items = InvoiceService.GetInvoiceItems(_invoiceId);
            // The counter is both the printed row number and the parity for shading: rows 2, 4, 6
            // get the light background.
            int i = 1; // Sequential counter for ID column
            foreach (var item in items)
            {
                var row = new TableRow();

                // TableRows don't support style triggers so we need to set it this way!!!
                if (i % 2 == 0)
                {
                    row.Background = Brushes.GhostWhite;
                }
                // Add cells with proper formatting
                row.Cells.Add(CreateCell(i.ToString(), "N")); // ID column
                row.Cells.Add(CreateCell($"{item.ServiceName}\n{item.Description}", "T")); // Name column
                row.Cells.Add(CreateCell(item.Quantity.ToString(), "N")); // Quantity column
                row.Cells.Add(CreateCell(item.UnitPrice.ToString(), "N"));
                // The line total is worked out here as unit price × quantity, e.g. 3 × 12.5 gives
                // 37.5, and formatted with the thread's current culture, not the UI culture set
                // earlier.
                row.Cells.Add(CreateCell($"{item.UnitPrice * item.Quantity}", "N"));

                DataRows.Rows.Add(row);
                i++;
            }
        }
        private TableCell CreateCell(string text, string alignment)
        {
            // "T" gives left alignment for text columns; any other code centres the cell.
            return new TableCell(new Paragraph(new Run(text)))
            {
                Padding = new Thickness(5),
                TextAlignment = alignment == "T" ? TextAlignment.Left : TextAlignment.Center,
                FontFamily = new FontFamily("Arial"),
                FontSize = 12
            };
        }
        private void GenerateQRCode()
        {
            try
            {
                // "None" leaves the QR image as it is; any other value, even an unknown one, goes
                // to LoadQR, which falls back to plain text.
                if (Properties.Settings.Default.EncodingType != "None")
                {
                    imgQRCode.Source = LoadQR();
                    imgQRCode.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Any exception from building the QR, such as a missing company, is shown here and
                // loading goes on without the QR image.
                HandyMessageBox.Show("Error generating QR code: " + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private BitmapImage LoadQR()
        {
            // Reads company fields directly, so a null company throws here and ends up in
            // GenerateQRCode's catch.
            var qrPayload = new InvoiceQrPayload()
            {
                CompanyName = company.Name,
                VatNumber = company.VATNumber,
                InvoiceNumber = invoice.InvoiceNumber,
                PaidAmount = invoice.Total,
                VatAmount = invoice.TaxAmount,
            };

            // All four branches build the QR the same way, with error correction level Q and 20
            // pixels per module; they differ only in the text encoded.
            if (Properties.Settings.Default.EncodingType == "TlvBase64")
            {
                // The QR carries the invoice's own issue time, in UTC.
                string base64TlvQr = ZATCA.GenerateZatcaQr(company.Name, company.VATNumber, invoice.IssueDate.ToUniversalTime(),
                   qrPayload.PaidAmount, qrPayload.VatAmount);

                var qrGenerator = new QRCoder.QRCodeGenerator();
                var qrCode = qrGenerator.CreateQrCode(base64TlvQr, QRCoder.QRCodeGenerator.ECCLevel.Q);
                // The using declaration disposes the GDI bitmap once it has been copied into a WPF
                // image.
                using var qrCodeImage = new QRCoder.QRCode(qrCode).GetGraphic(20);
                return BitmapToBitmapImage(qrCodeImage);

            }
            else if (Properties.Settings.Default.EncodingType == "SignedBase64")
            {
                string signedBase64 = SignedEncoding.GenerateSignedQrPayload(qrPayload);
                var qrGenerator = new QRCoder.QRCodeGenerator();
                var qrCode = qrGenerator.CreateQrCode(signedBase64, QRCoder.QRCodeGenerator.ECCLevel.Q);
                using var qrCodeImage = new QRCoder.QRCode(qrCode).GetGraphic(20);
                return BitmapToBitmapImage(qrCodeImage);
            }
            else if (Properties.Settings.Default.EncodingType == "Base64")
            {
                // Same fields as the plain-text fallback below, Base64-encoded before they go into
                // the QR.
                string encodedBase64 = BaseEncoding.Base64Encode($"Seller: {company.Name}\nVat No. {company.VATNumber}" +
                    $"\nInvoice No. {invoice.InvoiceNumber}\nPaid Amount: {qrPayload.PaidAmount}\nVAT Amount: {qrPayload.VatAmount}");
                var qrGenerator = new QRCoder.QRCodeGenerator();
                var qrCode = qrGenerator.CreateQrCode(encodedBase64, QRCoder.QRCodeGenerator.ECCLevel.Q);
                using var qrCodeImage = new QRCoder.QRCode(qrCode).GetGraphic(20);
                return BitmapToBitmapImage(qrCodeImage);
            }
            // Reached for any encoding setting that matches none of the three names above.
            var plainTextData = $"Seller: {company.Name}\nVat No. {company.VATNumber}\n" +
                $"Invoice No. {invoice.InvoiceNumber}\nPaid Amount: {qrPayload.PaidAmount}\nVAT Amount: {qrPayload.VatAmount}";

            var qrGeneratorPlain = new QRCoder.QRCodeGenerator();
            var qrCodePlain = qrGeneratorPlain.CreateQrCode(plainTextData, QRCoder.QRCodeGenerator.ECCLevel.Q);
            using var qrCodeImagePlain = new QRCoder.QRCode(qrCodePlain).GetGraphic(20);
            return BitmapToBitmapImage(qrCodeImagePlain);
        }
        /// <summary>
        /// Moves a System.Drawing bitmap into WPF by saving it as PNG into memory and decoding that
        /// stream.
        /// </summary>
        private BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // Save the bitmap to a memory stream in PNG format
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0; // Reset position to the start of the stream

                // Create a BitmapImage and set its source to the memory stream
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad; // Cache the image
                bitmapImage.StreamSource = memory; // Set the source to the memory stream
                bitmapImage.EndInit();
                // Freezing makes the image read-only and usable from other threads.
                bitmapImage.Freeze();

                return bitmapImage; // Return the created BitmapImage
            }
        }
        private void AddTotals()
        {
            InvoiceService.GetInvoiceItems(_invoiceId);
            string currency = DatabaseManager.GetSetting("Currency");
            // An empty or missing Currency setting falls back to "USD".
            if (string.IsNullOrEmpty(currency))
            {
                currency = "USD";
            }
            // N2 gives two decimals with group separators in the current culture, e.g. 1234.5
            // shows as "USD 1,234.50" under en-US.
            txtSubtotal.Text = $"{currency} {invoice.SubTotal:N2}";
            txtDiscount.Text = $"{currency} {invoice.DiscountAmount:N2}";
            txtNetTotal.Text = $"{currency} {invoice.NetTotal:N2}";
            txtTax.Text = $"{currency} {invoice.TaxAmount:N2}";
            txtTotal.Text = $"{currency} {invoice.Total:N2}";
            // Relies on LoadCompanyDetails having run; with no company both header texts are empty
            // and are collapsed here.
            if (string.IsNullOrEmpty(txtCompanyName.Text))
            {
                txtCompanyName.Visibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(txtInvoiceType.Text))
            {
                txtInvoiceType.Visibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(invoice.Notes))
            {
                // A dash stands in for empty notes, replacing the empty value set in
                // LoadCompanyDetails.
                txtCustomerNote.Text = "-";
            }
            if (invoice.DiscountAmount == 0)
            {
                // A discount of exactly zero hides its whole row; the tax row below follows the
                // same rule.
                GridDiscount.Visibility = Visibility.Collapsed;
            }
            if (invoice.TaxAmount == 0)
            {
                GridTax.Visibility = Visibility.Collapsed;
            }
        }
        private void ApplyTopBottomMargin()
        {
            // Uses the saved values, so the preview matches the last saved settings until
            // ButtonSaveSettings_Click applies the current box values.
            double topMargin = Properties.Settings.Default.TopMargin;
            double bottomMargin = Properties.Settings.Default.BottomMargin;

            TopGrid.Margin = new Thickness(0, topMargin, 0, 0);
            txtFooter.Margin = new Thickness(0, 0, 0, bottomMargin);
        }
    }
}
