/*
 * Restarts the application after confirmation. A Yes answer starts a second copy of the running
 * executable and then shuts the current application down, and any exception is reported in an
 * error box. A No answer only shows a cancellation notice.
 */
using ServicePOS.Dialogs;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace ServicePOS
{
    public static class AppHelper
    {
        public static void FullRestart()
        {
            var result = MsgBox.Show(
                "Restart the application",
                "App settings",
                "Warning",
                MessageBoxButton.YesNo
            );

            if (result == MessageBoxResult.Yes)
            {
                // If starting the new process throws, Shutdown is never reached, so the current
                // instance keeps running after the error box.
                try
                {
                    // Launch a new instance of the app
                    Process.Start(Process.GetCurrentProcess().MainModule.FileName);

                    // Exit gracefully
                    Thread.Sleep(300);
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    MsgBox.Show(
                        $"Failed to restart application: {ex.Message}",
                        "Restart Error",
                        "error",
                        MessageBoxButton.OK
                    );
                }
            }
            else
            {
                MsgBox.Show(
                    "Restart cancelled.",
                    "App settings",
                    "info",
                    MessageBoxButton.OK
                );
            }
        }

    }
}
