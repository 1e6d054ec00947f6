/*
 * Shows a saved invoice, built by InvoiceGridControl from its id, in a window sized to the current
 * screen, with wheel zoom and a list of the machine's printers. The user picks a printer, can save
 * it as the default PrinterName setting, and prints a chosen number of copies. Print_Click keeps
 * the window open, while BtnPrint_Click and F12 close it after a print that went ahead. Status
 * messages share one label, which a timer continuation hides again two seconds later. The UI
 * culture the thread had when the window was built is restored when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.Pages;
using ServicePOS.Services;

namespace ServicePOS.PrintPreview
{
    public partial class PrintPreviewWindow : Window
    {
        int _invoiceId;
        /// <summary>
        /// Created in Page_Loaded; the print handlers read its gridInvoice, so printing relies on
        /// Page_Loaded having run first.
        /// </summary>
        private InvoiceGridControl invoiceControl;
        /// <summary>
        /// Captured in the constructor so that OnClosed can put it back.
        /// </summary>
        System.Globalization.CultureInfo _originalUICulture;
        public PrintPreviewWindow(int invoiceId)
        {
            InitializeComponent();
            
            _originalUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            _invoiceId = invoiceId;
            this.PreviewMouseWheel += Window_PreviewMouseWheel;

        }

        /// <summary>
        /// Order matters here: the printer list must be filled before CheckPrinterExist can select
        /// the saved printer in it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
           
            try
            {
                // تطبيق الحجم المناسب
                ApplyWindowSize();

                // إضافة الطابعات
                AddPrinters();

                invoiceControl = new InvoiceGridControl(_invoiceId);
                MainGrid.Children.Add(invoiceControl);
                blPrinterSaved.Visibility = Visibility.Hidden;
                // تحقق من أن الطابعة المختارة في الـ ComboBox
                CheckPrinterExist();
                cmbPrinters.Focus();
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, "Printing Invoice", "error", MessageBoxButton.OK);
            }
        }
        protected override void OnClosed(EventArgs e)
        {
            // استعادة الثقافة الأصلية للواجهة
            System.Threading.Thread.CurrentThread.CurrentUICulture = _originalUICulture;
            base.OnClosed(e);
        }

        /// <summary>
        /// Uses the screen that holds this window's handle, takes 60% of its working area and
        /// centres the window in it. For example, a 1920×1040 working area at the origin gives
        /// 1152×624, with Left (1920−1152)/2 = 384 and Top (1040−624)/2 = 208.
        /// </summary>
        private void ApplyWindowSize()
        {
            var windowScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            this.Width = windowScreen.WorkingArea.Width * 0.6;
            this.Height = windowScreen.WorkingArea.Height * 0.6;
            this.Left = windowScreen.WorkingArea.Left + (windowScreen.WorkingArea.Width - this.Width) / 2;
            this.Top = windowScreen.WorkingArea.Top + (windowScreen.WorkingArea.Height - this.Height) / 2;
        }

        /// <summary>
        /// Matches the saved PrinterName without regard to case. When no printer matches, the
        /// selection is left as it was.
        /// </summary>
        private void CheckPrinterExist()
        {
            List<string> lstPrinters = cmbPrinters.Items.Cast<string>().ToList();
            int index = lstPrinters.FindIndex(item => item.Equals(Properties.Settings.Default.PrinterName, StringComparison.OrdinalIgnoreCase));
            if (index != -1)
            {
                cmbPrinters.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Each wheel step changes the zoom by 0.1, kept within 0.2 to 3.0. For example, stepping
        /// up from 2.95 gives 3.05, which is clamped to 3.0.
        /// </summary>
        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double zoom = this.ZoomTransform.ScaleX;
            if (e.Delta > 0)
                zoom += 0.1;
            else
                zoom -= 0.1;

            zoom = Math.Max(0.2, Math.Min(3.0, zoom));
            this.ZoomTransform.ScaleX = zoom;
            this.ZoomTransform.ScaleY = zoom;
        }
        /// <summary>
        /// Fills the printer list and hides the status label, reporting any failure in a message
        /// box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddPrinters();
                blPrinterSaved.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, "Error", "error", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Appends the names of local and connected print queues to the combo box without clearing
        /// it first. Each queue is disposed once its name is read, and the server and collection
        /// are disposed by the using declarations. On an error, any names already added stay in the
        /// list.
        /// </summary>
        void AddPrinters()
        {
            try
            {

                using LocalPrintServer printServer = new LocalPrintServer();
                // استرجاع قوائم الطابعات من الخادم الحالي
                using PrintQueueCollection printQueues = printServer.GetPrintQueues(new[]
                    {
                EnumeratedPrintQueueTypes.Local,
                EnumeratedPrintQueueTypes.Connections
            });

                // ملء الـ ComboBox بأسماء الطابعات
                foreach (PrintQueue queue in printQueues)
                {
                    cmbPrinters.Items.Add(queue.Name);
                    queue.Dispose();
                }
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, "Error", "error", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Saves the typed or selected printer name as the default and persists the settings; empty
        /// text is refused with a message.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(cmbPrinters.Text))
            {
                blPrinterSaved.Text = "Please select valid printer";
                blPrinterSaved.Visibility = Visibility.Visible;

                // إخفاء الرسالة بعد 2 ثوانٍ
                Task.Delay(2000).ContinueWith(_ =>
                {
                    // The continuation runs on a thread-pool thread, so the label can only be
                    // changed through the window's Dispatcher.
                    this.Dispatcher.Invoke(() => blPrinterSaved.Visibility = Visibility.Hidden);
                });
                return;
            }

            // حفظ الطابعة في الإعدادات
            Properties.Settings.Default.PrinterName = cmbPrinters.Text;
            Properties.Settings.Default.Save();
            blPrinterSaved.Visibility = Visibility.Visible;

            // إخفاء الرسالة بعد 2 ثوانٍ
            Task.Delay(2000).ContinueWith(_ =>
            {
                this.Dispatcher.Invoke(() => blPrinterSaved.Visibility = Visibility.Hidden);
            });

        }
        /// <summary>
        /// Prints the requested number of copies and leaves the window open.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(cmbPrinters.Text))
            {
                blPrinterSaved.Text = "Please select valid printer";
                blPrinterSaved.Visibility = Visibility.Visible;

                // إخفاء الرسالة بعد 2 ثوانٍ
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() => blPrinterSaved.Visibility = Visibility.Hidden);
                });
                return;
            }
            // Converted to int; a count of zero or below is refused with a message and nothing is
            // printed.
            int counter = (int)txtCopies.Value; // عدد نسخ الطباعة
            if (IsPositiveInt(counter.ToString()))
            {
                for (int i = 0; i < counter; i++)
                {
                    // One call per copy, each sending the invoice grid to the named printer.
                    PrinterHelper.PrintGridDirectly(invoiceControl.gridInvoice, cmbPrinters.Text);
                }
            }
            else
            {
                blPrinterSaved.Text = "Select valid number";
                blPrinterSaved.Visibility = Visibility.Visible;

                // إخفاء الرسالة بعد 2 ثوانٍ
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() => blPrinterSaved.Visibility = Visibility.Hidden);
                });
            }
        }

        /// <summary>
        /// True only for text that parses as an int greater than zero: "3" is true, while "0" and
        /// "-2" are false.
        /// </summary>
        public bool IsPositiveInt(string input)
        {
            int number;
            return int.TryParse(input, out number) && number > 0;
        }

        /// <summary>
        /// Rejects typed text that contains any non-digit, so minus signs and decimal points cannot
        /// be entered.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); // فقط الأرقام
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Blocks the Ctrl+C/V/X shortcuts and the Insert and Delete clipboard combinations, so
        /// pasting cannot get round the digit-only input filter.
        /// </summary>
        private void txtCopies_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // منع اللصق والنسخ والقص
            if ((Keyboard.Modifiers == ModifierKeys.Control &&
                 (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X)) ||
                (e.Key == Key.Insert && Keyboard.Modifiers == ModifierKeys.Shift) ||
                (e.Key == Key.Insert && Keyboard.Modifiers == ModifierKeys.Control) ||
                (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift))
            {
                e.Handled = true;
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The window closes after printing; it stays open when the printer or the copy count
            // is refused, so the message can be read.
            if (PrintInvoice())
                this.Close();
        }

        /// <summary>
        /// Returns false when the printer or the copy count is refused.
        /// </summary>
        private bool PrintInvoice()
        {
            if (string.IsNullOrEmpty(cmbPrinters.Text))
            {
                blPrinterSaved.Text = "Please select a valid printer";
                blPrinterSaved.Visibility = Visibility.Visible;

                // إخفاء الرسالة بعد 2 ثوانٍ
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() => blPrinterSaved.Visibility = Visibility.Hidden);
                });
                return false;
            }

            int counter = (int)txtCopies.Value; // عدد نسخ الطباعة
            if (IsPositiveInt(counter.ToString()))
            {
                for (int i = 0; i < counter; i++)
                {
                    PrinterHelper.PrintGridDirectly(invoiceControl.gridInvoice, cmbPrinters.Text);
                }
                return true;
            }
            else
            {
                blPrinterSaved.Text = "Please select a valid number.";
                blPrinterSaved.Visibility = Visibility.Visible;

                // إخفاء الرسالة بعد 2 ثوانٍ
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() => blPrinterSaved.Visibility = Visibility.Hidden);
                });
                return false;
            }
        }

        /// <summary>
        /// The &amp;&amp; stops PrintInvoice from running for any key other than F12, and the
        /// window closes only when printing went ahead.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12 && PrintInvoice())
            {
                this.Close();
            }
        }
    }
}
