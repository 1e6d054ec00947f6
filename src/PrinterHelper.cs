using System;
using System.Windows.Controls;
using System.Printing;
using ServicePOS.Dialogs;

namespace ServicePOS
{
    class PrinterHelper
    {
        /// <summary>
        /// A null or empty printer name keeps the dialog's default queue. All failures are caught
        /// and reported here, and nothing is thrown to the caller.
        /// </summary>
        public static void PrintGridDirectly(Grid grid, string printerName)
        {
            try
            {
                var printDialog = new PrintDialog();

                // Both are released once the grid has been printed.
                using var printServer = new PrintServer();
                using var printQueue = string.IsNullOrEmpty(printerName) ? null : new PrintQueue(printServer, printerName);
                if (printQueue != null)
                {
                    printDialog.PrintQueue = printQueue;
                }

                // A grid that was never shown (direct print) has no layout yet and would print blank.
                grid.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                // Arranged at the size measured with unbounded space, so the grid prints at its
                // natural size rather than being clipped.
                grid.Arrange(new System.Windows.Rect(grid.DesiredSize));
                grid.UpdateLayout();
                printDialog.PrintVisual(grid, "Invoice");
            }
            catch (Exception ex)
            {
                MsgBox.Show("Printer '" + printerName + "' not found." + "\n" + ex.Message, "Error printing", "error", System.Windows.MessageBoxButton.OK);
                return;
            }
            
        }
    }
}
